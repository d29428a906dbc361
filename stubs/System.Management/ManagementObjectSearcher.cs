// Stand-in for WMI's System.Management (Mono's throws NotImplementedException), written from its callers:
// SnmpService.OnStop finds its children with "Select * From Win32_Process Where ParentProcessID=N" and
// DeskPcWs's ParentProcess reads its parent with "Select * From Win32_Process Where ProcessId=N". Win32_Process
// objects are made from /proc with the properties ProcessId, ParentProcessId and Name.
namespace System.Management
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.IO;
	using System.Text.RegularExpressions;

	/// <summary>
	/// Runs a WQL query of the form "Select * From Win32_Process [Where Property=Value]".
	/// </summary>
	public class ManagementObjectSearcher : Component
	{
		private static readonly Regex mQueryPattern = new Regex(
			@"^\s*select\s+\*\s+from\s+win32_process(\s+where\s+(?<property>\w+)\s*=\s*'?(?<value>[^']*?)'?)?\s*$",
			RegexOptions.IgnoreCase);

		private string mQuery;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="queryString">The WQL query run by Get</param>
		public ManagementObjectSearcher(string queryString)
		{
			mQuery = queryString;
		}

		/// <summary>
		/// Runs the query against the processes in /proc.
		/// </summary>
		/// <returns>One object per process that matches the Where clause (all of them without one)</returns>
		public ManagementObjectCollection Get()
		{
			Match query = mQueryPattern.Match(mQuery);
			if (!query.Success)
			{
				throw new NotSupportedException("Query not answered by this stand-in: " + mQuery);
			}
			List<ManagementBaseObject> processes = new List<ManagementBaseObject>();
			foreach (string directory in Directory.GetDirectories("/proc"))
			{
				uint processId;
				if (!uint.TryParse(Path.GetFileName(directory), out processId))
				{
					continue;
				}
				string stat;
				try
				{
					stat = File.ReadAllText(directory + "/stat");
				}
				catch (IOException)
				{
					// The process ended after the folder was listed.
					continue;
				}
				// "pid (name) state ppid ...": the name may itself hold spaces and brackets.
				int nameEnd = stat.LastIndexOf(')');
				string name = stat.Substring(stat.IndexOf('(') + 1, nameEnd - stat.IndexOf('(') - 1);
				uint parentProcessId = uint.Parse(stat.Substring(nameEnd + 2).Split(' ')[1]);

				ManagementObject process = new ManagementObject();
				process.Properties["ProcessId"] = processId;
				process.Properties["ParentProcessId"] = parentProcessId;
				process.Properties["Name"] = name;
				if (!query.Groups["property"].Success
					|| Convert.ToString(process[query.Groups["property"].Value]) == query.Groups["value"].Value)
				{
					processes.Add(process);
				}
			}
			return new ManagementObjectCollection(processes);
		}
	}

	/// <summary>
	/// The objects a query found.
	/// </summary>
	public class ManagementObjectCollection : IEnumerable, IDisposable
	{
		private List<ManagementBaseObject> mObjects;

		internal ManagementObjectCollection(List<ManagementBaseObject> objects)
		{
			mObjects = objects;
		}

		/// <summary>
		/// Enumerates the objects found.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return mObjects.GetEnumerator();
		}

		/// <summary>
		/// Holds nothing to release.
		/// </summary>
		public void Dispose()
		{
		}
	}

	/// <summary>
	/// A WMI object: its properties by name, the name compared without regard to case as WQL does.
	/// </summary>
	public class ManagementBaseObject : Component
	{
		internal Dictionary<string, object> Properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// The value of the named property.
		/// </summary>
		public object this[string propertyName]
		{
			get { return Properties[propertyName]; }
		}
	}

	/// <summary>
	/// A WMI object of a class instance (here a Win32_Process).
	/// </summary>
	public class ManagementObject : ManagementBaseObject
	{
	}
}
