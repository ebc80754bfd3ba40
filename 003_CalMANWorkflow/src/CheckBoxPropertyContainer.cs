/*
 * Groups checkbox properties under one entry that forwards save and restore to each box. Boxes
 * registered through DisposedByOther are skipped when the container disposes its children.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace CalMAN_Workflow
{
	public class CheckBoxPropertyContainer : PropertiesControlVM
	{
		private List<CheckBoxProperty> ownedByOthers = new List<CheckBoxProperty>();

		public ObservableCollection<CheckBoxProperty> CheckBoxes { get; private set; }

		public CheckBoxPropertyContainer()
		{
			// Sort order value for this container.
			DisplayOrder = 99;
			CheckBoxes = new ObservableCollection<CheckBoxProperty>();
		}

		public override void RestoreData(ChildWindowSaved restoreData)
		{
			// Unlike SaveData, this loop does not skip null entries.
			foreach (var property in CheckBoxes)
			{
				property.RestoreData(restoreData);
			}            
		}

		public void DisposedByOther(CheckBoxProperty checkBox)
		{
			// Registers a box whose disposal belongs to another owner, so DisposeManaged leaves it
			// alone.
			ownedByOthers.Add(checkBox);
		}

		public override void SaveData(ChildWindowSaved saveData)
		{
			foreach (var property in CheckBoxes)
			{
				if (property != null)
				{
					property.SaveData(saveData);
				}
			}
		}

		protected override void DisposeManaged()
		{
			foreach (var item in this.CheckBoxes)
			{
				if (!ownedByOthers.Contains(item))
				{
					item.Dispose();
				}				
			}
			base.DisposeManaged();
		}
	}
}
