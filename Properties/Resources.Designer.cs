namespace FWUpdater.Properties
{
  using System.Drawing;
  using System.Resources;

  /// <summary>
  /// Strongly typed access to the images in Resources.resx
  /// </summary>
  internal static class Resources
  {
    private static ResourceManager resourceMan;

    internal static ResourceManager ResourceManager
    {
      get
      {
        if (resourceMan == null)
        {
          resourceMan = new ResourceManager("FWUpdater.Properties.Resources", typeof(Resources).Assembly);
        }
        return resourceMan;
      }
    }

    internal static Bitmap about
    {
      get { return (Bitmap)ResourceManager.GetObject("about"); }
    }

    internal static Bitmap connect
    {
      get { return (Bitmap)ResourceManager.GetObject("connect"); }
    }

    internal static Bitmap disconnect
    {
      get { return (Bitmap)ResourceManager.GetObject("disconnect"); }
    }

    internal static Bitmap refresh
    {
      get { return (Bitmap)ResourceManager.GetObject("refresh"); }
    }

    internal static Bitmap system_network
    {
      get { return (Bitmap)ResourceManager.GetObject("system_network"); }
    }
  }
}
