/*
 * Publishes images from registered live icon providers into the shared icon library. When the
 * watcher reports a RefreshIconLibrary signal, each provider is polled on its own task and the
 * caller waits for all of them. Each non-null graphic replaces the icons tagged with that
 * provider's ClientId, and a NewIcon signal follows. Start and Stop only control the watcher.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Weltezo.Acw.Graphics;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.IconLibrary;

namespace Weltezo.Citp.Titan
{
  public class IconManager
  {
    private HashSet<ILiveIconProvider> iconProviders = new HashSet<ILiveIconProvider>();

    private Dictionary<Guid, String> clientToIcon = new Dictionary<Guid, string>();

    public IconManager()
    {
      // refreshWatcher is declared below, but as a field initializer it exists before this body
      // runs.
      refreshWatcher.IconsChanged += refreshWatcher_IconsChanged;
    }

    void refreshWatcher_IconsChanged(object sender, EventArgs e)
    {
      try
      {
        PollForIcons();
      }
      catch (Exception ex)
      {
        // A failing provider surfaces from Task.WaitAll as an AggregateException and is logged
        // here rather than rethrown.
        ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Error);
      }
    }


    public void Start()
    {
      refreshWatcher.Start();
    }

    public void Stop()
    {
      refreshWatcher.Stop();
    }

    private IconWatcher refreshWatcher = new IconWatcher(IconEvents.RefreshIconLibrary);

    public void RegisterIconProvider(ILiveIconProvider provider)
    {
      // ClientId is the tag used to find and delete a provider's previous icons, so it cannot be
      // empty.
      if (provider.ClientId == Guid.Empty)
        throw new InvalidOperationException(
          "Unable to register an icon provider with an empty ClientId. Please set the client ID before attempting to register the provider.");

      iconProviders.Add(provider);
    }

    protected void PollForIcons()
    {
      List<Task> tasks = new List<Task>();
      foreach (var provider in iconProviders)
      {
        var t = new Task(() =>
        {
          var gfx = provider.UpdateLiveIcon();
          if (gfx != null)
            UpdateIconLibrary(provider, gfx.Data);
        });
        tasks.Add(t);
        t.Start();
      }

      Task.WaitAll(tasks.ToArray());
    }

    public void UpdateIconLibrary(ILiveIconProvider source, byte[] imageData)
    {
      // Icons tagged with the ClientId are deleted before the new one is saved; this runs on the
      // polling tasks, so calls for different providers can overlap.
      IconLibrary.Instance.DeleteIcons(IconLibrary.Instance.GetTagIcons(source.ClientId.ToString(), true, false, false));
      Stream stream = new MemoryStream(imageData);
      ScribbleIcon icon = IconLibrary.Instance.CreateFromStream(stream);

      icon.Name = source.LiveIconLabel;
      icon.Tags = new List<string>(source.Tags);
      icon.Tags.Add(source.ClientId.ToString());
      IconLibrary.Instance.SaveIcon(icon);

      clientToIcon[source.ClientId] = icon.Id;

      IconWatcher.Signal(IconEvents.NewIcon);
    }


  }
}
