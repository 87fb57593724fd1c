/*
 * Serves as the base view model for a workflow step: it holds a record's plan location, plan links
 * and attachment collections, and moves through the shared RemoteWorkflowContext. MoveNext
 * advances the context, stores it in the workflow service under its unique identifier and shows
 * the form or choice node view for that identifier. At the end of the workflow it saves the
 * context, clears the stored state and closes. NavMoveNext makes the same advance and returns the
 * result so the caller navigates. SaveAttachments files a new attachment by type and, for a stored
 * record, also saves a RecordFile and reprocesses the record cache.
 */
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using zallaLia.Mobile.Core.Caching;
using zallaLia.Mobile.Core.Data;
using zallaLia.Mobile.Core.Data.Plans;
using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.Data.Workflows;
using zallaLia.Mobile.Core.Helpers;
using zallaLia.Mobile.Core.Services;
using zallaLia.Mobile.Core.UI;
using zallaLia.Mobile.Core.Utilities;
using zallaLia.Mobile.Core.ViewModels.Forms;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace zallaLia.Mobile.Core.ViewModels.Workflows
{
	public abstract partial class WorkflowViewModel
		: ViewModel,
		IWorkflowViewModel,
		ISaveAttachments
	{
		protected IAlertDispatcher AlertDispatcher;

		public abstract void LoadFrom(WorkflowNode node, Record record);

		public abstract RecordFrame GetFrame();

		protected WorkflowViewModel()
		{
			// Resolved from the Mvx container at construction, so IAlertDispatcher must be
			// registered before any subclass is created.
			AlertDispatcher = Mvx.Resolve<IAlertDispatcher>();
		}

		#region Workflow helpers
		private string _title;

		public string Title
		{
			get { return _title; }
			set
			{
				_title = value;
				RaisePropertyChanged(() => Title);
			}
		}
		public int? PlanID { get; set; }
		public List<PlanLink> PlanLinks { get; set; }
		public double? XCoordinate { get; set; }
		public double? YCoordinate { get; set; }
		public int? AssociatedHotspot { get; set; }
		public int? PlanLinkToDuplicate { get; set; }
		public RemoteWorkflowContext WorkflowContext { get; set; }
		public ObservableCollection<RecordFileViewModel> Videos { get; set; }
		public ObservableCollection<RecordFileViewModel> Images { get; set; }
		public ObservableCollection<RecordFileViewModel> Documents { get; set; }
		/// <summary>
		/// When launching a new workflow from the QR code reader, a option group value 
		/// ID will be the key parameter to personalize the workflow the user will be 
		/// working on.
		/// The OG value ID is stored in the WorkflowViewModel.
		/// </summary>
		public int OptionGroupValueIdFromQrCode { get; set; }

		/// <summary>
		/// Only images pending upload get thumbnails. The two passes fill the standard and large
		/// keys independently, so an image that already has a standard key but no large key gets
		/// only the large one.
		/// </summary>
		public void CreateThumbnailsForNewImages()
		{
			var thumbnailGenerator = Mvx.Resolve<IThumbnailGenerator>();
			foreach (var image in Images.Where(image => image.RequireUpload && string.IsNullOrWhiteSpace(image.ThumbnailKey)))
				image.ThumbnailKey = thumbnailGenerator.GenerateAndSaveThumbnail(ThumbnailSize.Standard, image.StorageKey);
			foreach (var image in Images.Where(image => image.RequireUpload && string.IsNullOrWhiteSpace(image.LargeThumbnailKey)))
				image.LargeThumbnailKey = thumbnailGenerator.GenerateAndSaveThumbnail(ThumbnailSize.Large, image.StorageKey);
		}

		public IEnumerable<RecordFile> GetAttachments()
		{
			// Union drops duplicates by the entries' default equality, so an entry that appears in
			// two collections becomes one attachment.
			return Images.Union(Videos)
				.Union(Documents)
				.FromViewModels();
		}

		public IWorkflowService WorkflowService { get; set; }

		/// <summary>
		/// A placeholder link is added only when PlanID, XCoordinate and YCoordinate all have
		/// values. For example, plan 5 at (0.2, 0.7) returns the existing links plus a placeholder
		/// on plan 5 at those coordinates. If any of the three is missing, PlanLinks is returned
		/// unchanged.
		/// </summary>
		public IEnumerable<PlanLink> GetPlanLinks()
		{

			PlanLink defaultPlanLink = null;

			if (XCoordinate.HasValue && YCoordinate.HasValue && PlanID.HasValue)
			{
				defaultPlanLink = new PlanLink
				{
					PlanID = Convert.ToInt32(PlanID),
					XLocation = Convert.ToDouble(XCoordinate),
					YLocation = Convert.ToDouble(YCoordinate),
					IsPlaceholder = true
				};
			}
			if (defaultPlanLink != null)
			{
				return PlanLinks.Union(new[] { defaultPlanLink });
			}
			return PlanLinks;
		}

		public void SetRecordFiles(IEnumerable<RecordFile> recordFiles)
		{
			// Materialised once so the three filters below read a list instead of enumerating the
			// caller's sequence three times.
			recordFiles = recordFiles.ToList();
			// Each collection is cleared first, so a repeated call replaces the attachments
			// instead of appending; files flagged as none of the three types are left out.
			Images.Clear();
			Images.AddRange(recordFiles.Where(file => file.IsImage).FromDbModels());
			Videos.Clear();
			Videos.AddRange(recordFiles.Where(file => file.IsVideo).FromDbModels());
			Documents.Clear();
			Documents.AddRange(recordFiles.Where(file => file.IsDocument).FromDbModels());
		}

		#region public ICommands
		public ICommand MoveNext
		{
			get
			{
				// Each read of the property builds a new command.
				return new MvxCommand(() =>
				{
					if (WorkflowContext.MoveNext())
					{
						switch ((NodeType)WorkflowContext.CurrentNode.NodeTypeID)
						{
							case NodeType.FormNode:
								// The context is stored under the same identifier that is passed
								// to the next view model.
								WorkflowService.SetWorkflowState(WorkflowContext.UniqueIdentifier, WorkflowContext);
								ShowViewModel(NodeType.FormNode, WorkflowContext.UniqueIdentifier);
								break;
							case NodeType.ChoiceNode:
								WorkflowService.SetWorkflowState(WorkflowContext.UniqueIdentifier, WorkflowContext);
								ShowViewModel(NodeType.ChoiceNode, WorkflowContext.UniqueIdentifier);
								break;
							default:
								throw new InvalidOperationException("Attempting to advance to an unknown type of node");
						}
					}
					else
					{
						// When the context cannot advance, its state is saved, the stored
						// in-progress entry is cleared and this view model closes.
						WorkflowContext.SaveState();
						WorkflowService.SetWorkflowState(WorkflowContext.UniqueIdentifier, null);
						Close(this);
					}
				});
			}
		}

		/// <summary>
		/// Use this for the next buttons of the workflow forms
		/// Does the same as MoveNext, but returns a bool, the node type and the 
		/// workflow's unique identifier instead of navigating.
		/// 
		/// If the bool is true, navigation continues (avoids the use of another 
		/// more heavy interface)
		/// If the bool is false, we should just close 
		/// </summary>
		public (bool, NodeType, string) NavMoveNext()
		{
			// On the end path this returns (false, StartNode, "") without saving the context or
			// closing. The node type and empty identifier carry no meaning there, so callers must
			// check the bool first.
			if (WorkflowContext.MoveNext())
			{
				switch ((NodeType)WorkflowContext.CurrentNode.NodeTypeID)
				{
					case NodeType.FormNode:
						WorkflowService.SetWorkflowState(WorkflowContext.UniqueIdentifier, WorkflowContext);
						return (true, NodeType.FormNode, WorkflowContext.UniqueIdentifier);
					case NodeType.ChoiceNode:
						WorkflowService.SetWorkflowState(WorkflowContext.UniqueIdentifier, WorkflowContext);
						return (true, NodeType.ChoiceNode, WorkflowContext.UniqueIdentifier);
					default:
						throw new InvalidOperationException("Attempting to advance to an unknown type of node");
				}
			}
			else
			{
				return (false, NodeType.StartNode, "");
			}
		}

		public ICommand ConfirmCancelWorkflow
		{
			get { return new MvxCommand(ConfirmCancel); }
		}
		public ICommand CancelWorkflow
		{
			get
			{
				return new MvxCommand(() =>
				{
					// remove reference to serialized node searches so they don't appear to still be in progress.
					WorkflowService.SetWorkflowState(WorkflowContext.UniqueIdentifier, null);
					Close(this);
				});
			}
		}

		#endregion

		/// <summary>
		/// A recordID of 0 means the record is only on the device, so the file is just added to the
		/// matching collection with RequireUpload set. A filename matching none of the three types
		/// is ignored in that branch.
		/// </summary>
		public void SaveAttachments(string filename, int recordID, string name = "")
		{
			// If the record is on the device.
			if (recordID == 0)
			{
				if (FileUtilities.IsImage(filename))
				{
					Images.Add(new RecordFileViewModel
					{
						Filename = name,
						StorageKey = filename,
						RequireUpload = true,
						DateUploaded = DateTime.UtcNow
					});
				}
				else if (FileUtilities.IsVideo(filename))
				{
					Videos.Add(new RecordFileViewModel
					{
						Filename = name,
						StorageKey = filename,
						RequireUpload = true,
						DateUploaded = DateTime.UtcNow
					});
				}
				else if (FileUtilities.IsDocument(filename))
				{
					Documents.Add(new RecordFileViewModel
					{
						Filename = name,
						StorageKey = filename,
						RequireUpload = true,
						DateUploaded = DateTime.UtcNow
					});
				}
			}
			else
			{
				// For a stored record, the file is appended to a copy of its file list, which is
				// assigned back and saved. This happens before the type check, so even an
				// unmatched file is attached to the record.
				IRepository<Record> _recordService = Mvx.Resolve<IRepository<Record>>();
				var _record = _recordService.Get(recordID);

				var file = new RecordFile
				{
					Filename = name,
					DateUploaded = DateTime.UtcNow,
					RecordID = _record.ID,
					StorageKey = filename,
					RequireUpload = true,
					IsDownloaded = true,
				};

				var _recordFiles = _record.RecordFiles.ToList();
				_recordFiles.Add(file);
				_record.RecordFiles = _recordFiles;
				_recordService.Save(_record);

				if (FileUtilities.IsImage(filename))
				{
					Images.Add(new RecordFileViewModel
					{
						Filename = name,
						StorageKey = filename,
						RequireUpload = true,
						DateUploaded = DateTime.UtcNow
					});
				}
				else if (FileUtilities.IsVideo(filename))
				{
					Videos.Add(new RecordFileViewModel
					{
						Filename = name,
						StorageKey = filename,
						RequireUpload = true,
						DateUploaded = DateTime.UtcNow
					});
				}
				else if (FileUtilities.IsDocument(filename))
				{
					Documents.Add(new RecordFileViewModel
					{
						Filename = name,
						StorageKey = filename,
						RequireUpload = true,
						DateUploaded = DateTime.UtcNow
					});
				}

				// Save to record file
				Mvx.Resolve<IRepository<RecordFile>>().Save(file);
				// The entry names the stored row, so saving the form does not store the file again.
				foreach (var added in Images.Concat(Videos).Concat(Documents).Where(entry => entry.ID == 0 && entry.StorageKey == filename))
				{
					added.ID = file.ID;
					added.RecordID = file.RecordID;
				}

				// reprocess the record
				Mvx.Resolve<IRecordCache>().ProcessRecord(_recordService.Get(recordID));

				// Refresh all bindings
				RaiseAllPropertiesChanged();
			}
		}
		#endregion
	}
}
