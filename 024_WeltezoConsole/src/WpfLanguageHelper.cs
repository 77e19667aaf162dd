using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Weltezo.Console
{
  public class WpfLanguageHelper
  {
    /// <summary>
    /// Dictionary instances already scanned, so one reachable from several parents, or through a
    /// cycle, is walked only once.
    /// </summary>
    readonly HashSet<ResourceDictionary> visited = new HashSet<ResourceDictionary>();
    /// <summary>
    /// Source URIs already scanned, so two instances loaded from the same file count once;
    /// dictionaries without a Source are tracked only by instance.
    /// </summary>
    readonly HashSet<string> sources = new HashSet<string>();
    /// <summary>
    /// Clears the previous results and scans the application resources plus the
    /// Weltezo.Screens.Touch generic.xaml. Returns the number of distinct dictionaries visited.
    /// </summary>
    public int FindAndVerify()
    {
      
      // Every result collection is reset, so repeated calls do not accumulate earlier findings.
      ParsingExceptions = new List<Exception>();
      this.untranslatedStrings.Clear();
      this.visited.Clear();
      this.sources.Clear();
      if (Application.Current != null)
        DiscoverResources(Application.Current.Resources);
      DiscoverResources(Application.LoadComponent(new System.Uri("/Weltezo;component/themes/generic.xaml", System.UriKind.Relative)) as ResourceDictionary);
      return visited.Count;
    }

    private void DiscoverResources(ResourceDictionary resourceDictionary)
    {
      if (visited.Contains(resourceDictionary)) return;
      visited.Add(resourceDictionary);
      string source = string.Empty;

      if (resourceDictionary.Source != null)
      {
        source = resourceDictionary.Source.ToString();
        if (!string.IsNullOrEmpty(source))
        {
          if (sources.Contains(source))
            return;

          sources.Add(source);

        }
      }

      // Merged dictionaries are scanned before this dictionary's own entries.
      foreach (ResourceDictionary dictionary in resourceDictionary.MergedDictionaries)
      {
        DiscoverResources(dictionary);
      }

      foreach (DictionaryEntry resource in resourceDictionary)
      {
        // CheckText reads these shared context fields, so they are set before each check; nested
        // scans overwrite them.
        keyContext = resource.Key.ToString();
        var template = resource.Value as FrameworkTemplate;
        if (template != null)
        {
          dictionaryContext = source;
          CheckTemplate(template);
        }

        var style = resource.Value as Style;
        if (style != null)
        {
          dictionaryContext = source;
          CheckStyle(style);
        }
      }
    }
    void CheckStyle(Style style)
    {
      foreach (var setter in style.Setters)
      {
        // Only setters holding a template are followed; any other setter value, even a plain
        // string, is not checked.
        if (setter is Setter && ((setter as Setter).Value is FrameworkTemplate))
        {
          var template = (setter as Setter).Value as FrameworkTemplate;
          CheckTemplate(template);
        }
      }
      DiscoverResources(style.Resources);
    }
    void CheckTemplate(FrameworkTemplate template)
    {
      try
      {
        // A failed content load is recorded and the scan goes on, and the template's resources are
        // still scanned.
        DependencyObject root = template.LoadContent();
        SearchLogicalTree(root);
      }
      catch (Exception exp)
      {
        ParsingExceptions.Add(exp);
      }
      DiscoverResources(template.Resources);
    }


    public List<Exception> ParsingExceptions { get; set; }

    public void SearchLogicalTree(object referenceObject)
    {
      if (referenceObject == null) return;
      if (referenceObject is DependencyObject)
      {
        foreach (var child in LogicalTreeHelper.GetChildren((DependencyObject)referenceObject))
        {
          SearchLogicalTree(child);
        }
      }

      if (referenceObject is string) CheckText(referenceObject as string);

      // Column headers are not logical children of the grid, so they are searched explicitly.
      if (referenceObject is DataGrid)
      {
        foreach (var col in (referenceObject as DataGrid).Columns)
        {
          SearchLogicalTree(col.Header);
        }
      }
      if (referenceObject is ItemsControl)
      {
        var itemsControl = referenceObject as ItemsControl;
        if (itemsControl.ItemTemplate != null) CheckTemplate(itemsControl.ItemTemplate);
      }

    }


    string dictionaryContext = string.Empty;
    string keyContext = string.Empty;

    HashSet<Tuple<string, string>> untranslatedStrings = new HashSet<Tuple<string, string>>();

    public IEnumerable<Tuple<string, string>> UnTranslateableStrings
    {
      get { return untranslatedStrings; }
    }

    private void CheckText(string test)
    {
      // Text made only of '*' characters, or empty, is skipped: "***" is ignored, while "Save" is
      // recorded.
      if (test.Any(c => c != '*'))
      {
        this.untranslatedStrings.Add(new Tuple<string, string>(string.Format("{0}:{1}", dictionaryContext, keyContext), test));
      }
    }



  }
}
