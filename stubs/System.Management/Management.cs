// Stand-in for the .NET Framework's System.Management (WMI), which Mono does not implement: the
// scope, query, searcher and result collection that the parts call, answering from this machine
// through the classes listed in WmiClasses.cs.
using System.Collections;
using System.Collections.Generic;

namespace System.Management
{
	public class ManagementScope
	{
		public ManagementScope(string path)
		{
			Path = path;
		}

		internal string Path { get; private set; }
	}

	public class ObjectQuery
	{
		public ObjectQuery(string queryString)
		{
			QueryString = queryString;
		}

		internal string QueryString { get; private set; }
	}

	public class ManagementObjectSearcher : IDisposable
	{
		private readonly ManagementScope _scope;

		private readonly ObjectQuery _query;

		public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
		{
			_scope = scope;
			_query = query;
		}

		public ManagementObjectCollection Get()
		{
			return new ManagementObjectCollection(WmiClasses.Query(_scope.Path, _query.QueryString));
		}

		/// <summary>
		/// Holds nothing to release here, unlike WMI's.
		/// </summary>
		public void Dispose()
		{
		}
	}

	public class ManagementObjectCollection : IEnumerable<ManagementBaseObject>, IDisposable
	{
		private readonly List<ManagementBaseObject> _objects;

		internal ManagementObjectCollection(List<ManagementBaseObject> objects)
		{
			_objects = objects;
		}

		public IEnumerator<ManagementBaseObject> GetEnumerator()
		{
			return _objects.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public void Dispose()
		{
		}
	}
}
