// Stand-in for the .NET Framework's System.Management (WMI), which Mono does not implement: one
// instance of a WMI class, its properties read by name; what Put writes is kept by WmiState.cs.
using System.Collections.Generic;
using System.Globalization;

namespace System.Management
{
	public class ManagementBaseObject
	{
		private readonly Dictionary<string, object> _properties;

		internal ManagementBaseObject(string className, string keyProperty, IDictionary<string, object> properties)
		{
			ClassName = className;
			_properties = new Dictionary<string, object>(properties, StringComparer.OrdinalIgnoreCase);
			Key = Convert.ToString(_properties[keyProperty]);
			Changed = new List<string>();
		}

		internal string ClassName { get; private set; }

		/// <summary>
		/// The value of the class's key property, which tells this instance from the others.
		/// </summary>
		internal string Key { get; private set; }

		/// <summary>
		/// The properties set since the instance was read; Put keeps these.
		/// </summary>
		internal List<string> Changed { get; private set; }

		public object this[string propertyName]
		{
			get { return _properties[propertyName]; }
		}

		public void SetPropertyValue(string propertyName, object propertyValue)
		{
			// As WMI, only a property that the class has can be set.
			if (!_properties.ContainsKey(propertyName))
				throw new ArgumentException("Not found: " + ClassName + "." + propertyName, "propertyName");

			_properties[propertyName] = propertyValue;
			Changed.Add(propertyName);
		}

		/// <summary>
		/// Gives a property the value that an earlier Put kept, in the type that the class gives it.
		/// </summary>
		internal void Restore(string propertyName, string value)
		{
			object current;

			if (_properties.TryGetValue(propertyName, out current))
				_properties[propertyName] = current == null ? value : Convert.ChangeType(value, current.GetType(), CultureInfo.InvariantCulture);
		}
	}

	public class ManagementObject : ManagementBaseObject
	{
		internal ManagementObject(string className, string keyProperty, IDictionary<string, object> properties)
			: base(className, keyProperty, properties)
		{
		}

		public void Put()
		{
			WmiState.Save(this);
		}
	}
}
