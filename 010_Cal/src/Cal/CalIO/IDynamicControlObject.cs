/*
 * Contract for reading and writing controls by string key, as numbers or text, with an immediate
 * flag on writes, a dirty flag and a commit event.
 */
using System;
using System.Windows;

namespace Cal.CalIO
{
	internal interface IDynamicControlObject : System.ComponentModel.INotifyPropertyChanged
	{
		event EventHandler ControlsCommitted;

		double GetControlValue(string key);

		bool SetControlValue(string key, double value, bool immediate);

		string GetControlValuesList(string key);

		bool ClearCache(string key);

		string GetControlTextValue(string key);

		bool SetControlStringValue(string key, string value, bool immediate);

		bool IsFastUpdate { get;  }

		bool IsControlsDirty { get; }
	}
}
