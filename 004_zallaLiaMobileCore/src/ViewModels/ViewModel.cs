using System;
using System.Collections.Generic;
using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.Services;
using Cirrious.MvvmCross.ViewModels;
using System.Windows.Input;

namespace zallaLia.Mobile.Core.ViewModels
{
    /// <summary>
    /// Base for view models that open form or choice views by object ID or by workflow context key.
    /// </summary>
    public abstract class ViewModel : MvxViewModel
    {
        public const string ObjectIDKey = "ObjectID";

        protected void ShowViewModel<TModel>(int objectId)
            where TModel : IMvxViewModel
        {
            // Navigation parameters are passed as strings, so the ID is converted here and must be
            // parsed back by the target view model.
            ShowViewModel<TModel>(new Dictionary<string, string>
            {
                { ObjectIDKey,       Convert.ToString(objectId) }
            });
        }

        protected ICommand GetShowViewModelCommand<TModel>()
            where TModel : IMvxViewModel
        {
            return new MvxCommand(() => ShowViewModel<TModel>());
        }

        /// <summary>
        /// Only form and choice nodes have a view; any other node type throws instead of
        /// navigating.
        /// </summary>
        protected void ShowViewModel(NodeType nodeType, string remoteWorkflowContextKey)
        {
            switch (nodeType)
            {
                case NodeType.FormNode:
                    ShowViewModel<FormViewModel>(new Dictionary<string, string>
                    { { ViewModelLocator.WorkflowContextKey, remoteWorkflowContextKey } });
                    break;
                case NodeType.ChoiceNode:
                    ShowViewModel<ChoiceViewModel>(new Dictionary<string, string>
                    { { ViewModelLocator.WorkflowContextKey, remoteWorkflowContextKey } });
                    break;
                default:
                    throw new KeyNotFoundException("Couldn't find next view model.");
            }
        }

        /// <summary>
        /// Routes the same way as the workflow overload but passes the record ID; record must not
        /// be null.
        /// </summary>
        protected void ShowViewModel(NodeType nodeType, Record record)
        {
            var bundle = new Dictionary<string, string>
            {
                { ObjectIDKey, Convert.ToString(record.ID) }
            };
            
            switch (nodeType)
            {
                case NodeType.FormNode:
                    ShowViewModel<FormViewModel>(bundle);
                    break;
                case NodeType.ChoiceNode:
                    ShowViewModel<ChoiceViewModel>(bundle);
                    break;
                default:
                    throw new KeyNotFoundException("Couldn't find next view model.");
            }
        }

        public virtual void OnViewDidLoad()
        {
            // Template method - do nothing by default.

            // Do NOT call ShowViewModel or change context in this method - it fires before
            // the platform ViewController > base.ViewDidLoad is called. This will cause
            // a crash when the NavigationController attempts to push a new frame onto the stack.
        }

        public virtual void OnViewDidAppear()
        {
            // Template method - do nothing by default.
        }

        public virtual void OnViewDidDisappear()
        {
            // Template method - do nothing by default.  
        }
    }
}
