using System;
using System.Collections.Generic;
using System.Windows;

namespace Weltezo.General.WpfControlLibrary
{
	/// <summary>
   /// Overrides <see cref="ResourceDictionary" /> to allow sharing of resource dictionaries referenced in XAML in other resource dictionaries.
   /// </summary>
   /// <remarks>
   /// This class is used as the <see cref="ResourceDictionary" /> will not appropriately share instances when it is instantiated and included in a <see cref="ResourceDictionary.MergedDictionaries" /> collection in another resource dictionary. Instead, it will generate a new instance each time it is included.
   /// </remarks>
   public class SharedResourceDictionary : ResourceDictionary
   {
      /// <summary>
      /// Local member of the source Uri.
      /// </summary>
      Uri _source;

      /// <summary>
      /// Gets or sets the uniform resource identifier (URI) to load resources from.
      /// </summary>
      public new Uri Source
      {
         get
         {
            return _source;
         }
         set
         {
            // Setting the same Uri again does nothing; a null after a non-null Uri reaches the
            // dictionary lookup, which throws ArgumentNullException.
            if (value != _source) {
               _source = value;

               // If the dictionary is already loaded, get if from the shared resources
               WeakReference<ResourceDictionary> resource;
               if (sharedDictionaries.TryGetValue(value, out resource)) {
                  ResourceDictionary target;
                  // A live shared copy is merged instead of being loaded again; this instance's
                  // own base Source then stays unset.
                  if (resource.TryGetTarget(out target)) {
                     this.MergedDictionaries.Add(target);
                     return;
                  }
               }

               // If we get here we have not loaded the target resource yet
               sharedDictionaries[value] = new WeakReference<ResourceDictionary>(this);
               base.Source = value;
            }
         }
      }


      /// <summary>
      /// Returns a <see cref="String" /> representation of this instance.
      /// </summary>
      /// <returns>
      /// Returns a <see cref="String" /> representation of this instance.
      /// </returns>
      public override string ToString()
      {
         return _source.ToString();
      }

      /// <summary>
      /// Process-wide cache keyed by Uri; weak references let unused dictionaries be collected,
      /// after which the next request loads anew.
      /// </summary>
      private static Dictionary<Uri, WeakReference<ResourceDictionary>> sharedDictionaries = new Dictionary<Uri, WeakReference<ResourceDictionary>>();
   }
}
