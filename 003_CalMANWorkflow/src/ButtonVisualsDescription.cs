/*
 * Holds a button's look, meaning its image, mode and text, and saves and restores them as flat
 * properties on a child window. It subscribes to the workflow's image collection when constructed
 * so it can fall back to the default button image when its current image is removed. Dispose
 * removes that subscription, so an instance should be disposed when its window goes away.
 */
using Cal.CalIO;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace CalMAN_Workflow
{
	public class ButtonVisualsDescription : INotifyPropertyChanged, IDisposable
	{
		#region Property Save/Load Keys
		public static readonly string IMAGE_INDEX_KEY = "ImageIndex";
		public static readonly string IMAGE_ID_KEY = "ImageUniqueIndex";
		public static readonly string BUTTON_MODE = "ButtonTypeMode";
		public static readonly string BUTTON_TEXT = "TextButton_Text";
		#endregion Property Save/Load Keys

		private ChildWindowBaseVM TheChildContext;
		public event PropertyChangedEventHandler PropertyChanged;
		public ButtonVisualsDescription(ChildWindowBaseVM childContext)
		{
			this.TheChildContext = childContext;

			// Starts on the default image, so WF_Image has a value before any restore.
			WF_Image = TheChildContext.ParentWorkflow.NamedImages.BUTTON_DEFAULT;

			TheChildContext.ParentWorkflow.WorkflowImages.CollectionChanged += WorkflowImages_CollectionChanged;
		}

		private void WorkflowImages_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			// Runs on every change to the collection, but acts only when the current image is no
			// longer in it.
			if (TheChildContext != null && TheChildContext.ParentWorkflow != null && TheChildContext.ParentWorkflow.WorkflowImages != null && !TheChildContext.ParentWorkflow.WorkflowImages.Contains(WF_Image))
			{
				WF_Image = TheChildContext.ParentWorkflow.NamedImages.BUTTON_DEFAULT;
			}
		}

		#region Members		
		private WorkflowImage _wfImage;
		public ObservableCollection<WorkflowImage> AllImages
		{
			get
			{
				return TheChildContext.ParentWorkflow.WorkflowImages;
			} 
		}

		public WorkflowImage WF_Image
		{
			get
			{
				return _wfImage;
			}
			set
			{
				if (_wfImage != value)
				{
					// A null value leaves the current image unchanged but still raises the change
					// notification.
					if (value != null)
						_wfImage = value;
					OnPropertyChanged("WF_Image");
				}
			}
		}

		private ButtonTypes _ButtonType;
		public ButtonTypes ButtonType
		{
			get
			{
				return _ButtonType;
			}
			set
			{
				if (value != _ButtonType)
				{
					_ButtonType = value;
					OnPropertyChanged("ButtonType");
				}
			}
		}

		private string _ButtonText;
		public string ButtonText
		{
			get
			{
				return _ButtonText;
			}
			set 
			{
				if (value != _ButtonText)
				{
					_ButtonText = value;
					OnPropertyChanged("ButtonText");
				}
			}
		}
		#endregion Members

		public void SaveData( ChildWindowSaved saveData)
		{
			// Only the unique ID is written; IMAGE_INDEX_KEY is read in RestoreData but never
			// saved here.
			saveData.Properties.Add(new ChildWindowSavedProperty(IMAGE_ID_KEY, WF_Image.UniqueID));
			saveData.Properties.Add(new ChildWindowSavedProperty(BUTTON_MODE, ButtonType.ToString()));
			saveData.Properties.Add(new ChildWindowSavedProperty(BUTTON_TEXT, ButtonText));
		}


		public void RestoreData( ChildWindowSaved restoreData)
		{
			if (restoreData != null)
			{
				ChildWindowSavedProperty buttonMode;
				ButtonTypes btnType;
				// An unparsable mode string leaves ButtonType at its current value.
				if (restoreData.Properties.TryFindNode(BUTTON_MODE, out buttonMode) 
				    && CalAppPlatform.AppUtility.EnumTryParse<ButtonTypes>(buttonMode.Value, out btnType))
				{
					ButtonType = btnType;
				}

				// The buttonMode variable is reused here to hold the text node.
				if (restoreData.Properties.TryFindNode(BUTTON_TEXT, out buttonMode))
				{
					ButtonText = buttonMode.Value;
				}

				var imageUniqueID = restoreData.Properties.FindNode(IMAGE_ID_KEY);
				if (imageUniqueID != null)
				{
					// If no image has this ID, FirstOrDefault returns null and the setter keeps
					// the current image.
					WF_Image = TheChildContext.ParentWorkflow.WorkflowImages.FirstOrDefault( image=>image.UniqueID == imageUniqueID.Value  );
				}
				else
				{
					// The index node is consulted only when there is no ID node at all.
					var imageIndex_Node = restoreData.Properties.FindNode(IMAGE_INDEX_KEY);
					int imageIndex;
					// For example, with 3 images, index 2 selects the third image, while -1 or 3
					// fails the range check and keeps the current image.
					if (imageIndex_Node != null && int.TryParse(imageIndex_Node.Value, out imageIndex)
						&& imageIndex >= 0 && imageIndex < TheChildContext.ParentWorkflow.WorkflowImages.Count)
					{
						WF_Image = TheChildContext.ParentWorkflow.WorkflowImages[imageIndex];
					}
				}
			}
		}

		public void PromptNewImage()
		{
			var imgEditor = UI_Provider.NewWorkflowImageEditor(TheChildContext.ParentWorkflow);
			// The dialog result is not examined; this method only opens the editor.
			imgEditor.ShowDialog();
		}
		protected void OnPropertyChanged(string propertyName)
		{
			var p = PropertyChanged;
			if (p != null)
				p(this, new PropertyChangedEventArgs(propertyName));
		}

		#region Dispose
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// _disposed makes repeated calls harmless. The event is unhooked only on the disposing
		/// path, since a finalizer run should not touch other managed objects.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				_disposed = true;

				if (disposing)
				{
					this._wfImage = null;
					if (TheChildContext != null && TheChildContext.ParentWorkflow != null && TheChildContext.ParentWorkflow.WorkflowImages != null)
					{
						TheChildContext.ParentWorkflow.WorkflowImages.CollectionChanged -= WorkflowImages_CollectionChanged;
					}

				}
			}
		}

		/// <summary>
		/// The finalizer only marks the object disposed; Dispose(false) does no unsubscribing.
		/// </summary>
		~ButtonVisualsDescription() { Dispose(false); }


		private bool _disposed = false;
		#endregion Dispose
	}
}
