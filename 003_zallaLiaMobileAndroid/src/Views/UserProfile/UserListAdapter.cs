/*
 * Feeds a list view with user profiles, one row per item showing full name, email address and
 * server environment, read by position from the sequence passed in at construction.
 */
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Views;
using Android.Widget;
using zallaLia.Mobile.Core.ViewModels;
using zallaLia.Mobile.Core.ViewModels.Plans;

namespace zallaLia.Mobile.Android.Views.UserProfile
{
    public class UserListAdapter : BaseAdapter<UserProfileViewModel>
    {
        private readonly Activity _context;
        /// <summary>
        /// Held as passed in; Count and every row lookup enumerate it again through Count() or
        /// ElementAt().
        /// </summary>
        private readonly IEnumerable<UserProfileViewModel> _items;

        public UserListAdapter(Activity contex, IEnumerable<UserProfileViewModel> items)
        {
            _context = contex;
            _items = items;
        }

        public override long GetItemId(int position)
        {
            // The row ID is the position, so an item's ID changes when items move.
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // Reuses a recycled row when the list offers one; otherwise it inflates the item
            // layout with no parent.
            View view = convertView ?? _context.LayoutInflater.Inflate(Resource.Layout.user_profile_item, null);
            view.FindViewById<TextView>(Resource.Id.fullNameTextView).Text = _items.ElementAt(position).FullName;
            view.FindViewById<TextView>(Resource.Id.emailTextView).Text = _items.ElementAt(position).EmailAddress;
            view.FindViewById<TextView>(Resource.Id.environmentTextView).Text = _items.ElementAt(position).ServerEnvironment;
            return view;
        }

        public override int Count => _items.Count();
        public override UserProfileViewModel this[int position] => _items.ElementAt(position);
    }
}
