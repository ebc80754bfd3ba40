/*
 * Holds a chromaticity coordinate pair x, y, serialized as XML attributes, and raises
 * PropertyChanged only when a value actually changes; WhiteTarget derives from it and reuses
 * OnPropertyChanged.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using ClientPlatform;

namespace XmlDB
{
	public class ChromaticityTarget : IChromaticityTarget, INotifyPropertyChanged
	{
		private double _x;
		private double _y;

		public event PropertyChangedEventHandler PropertyChanged;

		[XmlAttribute]
		public double x
		{
			get { return _x; }
			set
			{
				if (value != _x)
				{
					_x = value;
					this.OnPropertyChanged("x");
				}
			}
		}
		[XmlAttribute]
		public double y
		{
			get { return _y; }
			set
			{
				if (value != _y)
				{
					_y = value;
					this.OnPropertyChanged("y");
				}
			}
		}

		protected void OnPropertyChanged(string propertyName)
		{
			// Copying the delegate to a local keeps a handler that is removed between the null
			// check and the call from causing a null invocation.
			PropertyChangedEventHandler handler = this.PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
