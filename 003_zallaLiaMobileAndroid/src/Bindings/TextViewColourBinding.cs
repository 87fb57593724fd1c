/*
 * One-way MvvmCross target binding that paints a TextView's background from an MvxColor, using
 * only its red, green and blue channels.
 */
using Android.Widget;
using Android.Graphics;
using Cirrious.MvvmCross.Binding.Droid.Target;
using Android.Views;
using Cirrious.CrossCore.UI;
using Cirrious.MvvmCross.Binding;

namespace zallaLia.Mobile.Android.Bindings
{
	public class TextViewColourBinding : MvxAndroidTargetBinding
	{
		public TextViewColourBinding (object target) : base (target)
		{
		}

		public override System.Type TargetType {
			get { return typeof(Color); }
		}

		public override void SetValue (object value)
		{
			var viewTarget = Target as TextView;
			if (viewTarget == null)
				return;

			var color = value as MvxColor;
			if (color == null)
				return;

			// Alpha is not carried over, since the three-channel Color constructor yields an
			// opaque colour.
			viewTarget.SetBackgroundColor(new Color(color.R, color.G, color.B));
		}

		public override MvxBindingMode DefaultMode {
			get {
				return MvxBindingMode.OneWay;
			}
		}

		protected override void SetValueImpl (object target, object value)
		{
			var viewTarget = target as TextView;
			if (viewTarget == null)
				return;

			// Unlike SetValue, this direct cast throws on a value that is not an MvxColor.
			var color = (MvxColor) value;
			viewTarget.SetBackgroundColor (new Color (color.R, color.G, color.B));
		}	
	}
}
