// Stand-in for WMI's System.Management on machines without it (Mono does not
// implement it). Only what the updater calls: a searcher whose Get() returns one
// object per file in the folder Win32_PnPEntity under the temp folder; each file
// holds lines Property=Value. The query is not evaluated.
namespace System.Management
{
  using System.Collections;
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;

  public class ManagementObjectSearcher : IDisposable
  {
    public ManagementObjectSearcher(string queryString)
    {
    }

    public ManagementObjectCollection Get()
    {
      string folder = Path.Combine(Path.GetTempPath(), "Win32_PnPEntity");
      List<ManagementBaseObject> objects = new List<ManagementBaseObject>();
      if (Directory.Exists(folder))
      {
        foreach (string file in Directory.GetFiles(folder).OrderBy(name => name, StringComparer.Ordinal))
        {
          objects.Add(new ManagementBaseObject(File.ReadAllLines(file)));
        }
      }
      return new ManagementObjectCollection(objects);
    }

    public void Dispose()
    {
    }
  }

  public class ManagementObjectCollection : IEnumerable
  {
    private readonly List<ManagementBaseObject> objects;

    internal ManagementObjectCollection(List<ManagementBaseObject> objects)
    {
      this.objects = objects;
    }

    public IEnumerator GetEnumerator()
    {
      return this.objects.GetEnumerator();
    }
  }

  public class ManagementBaseObject
  {
    private readonly Dictionary<string, string> properties = new Dictionary<string, string>();

    internal ManagementBaseObject(string[] lines)
    {
      foreach (string line in lines.Where(text => text.Contains("=")))
      {
        int split = line.IndexOf('=');
        this.properties[line.Substring(0, split)] = line.Substring(split + 1);
      }
    }

    public object GetPropertyValue(string propertyName)
    {
      string value;
      return this.properties.TryGetValue(propertyName, out value) ? value : null;
    }
  }
}
