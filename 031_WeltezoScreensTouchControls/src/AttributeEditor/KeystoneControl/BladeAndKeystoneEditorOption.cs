/*
 * Option for the attribute editor that carries a dictionary from FixtureControlId to
 * FixtureControlStateInfo, plus a HasRotates flag.
 */
using System.Collections.Generic;
using System.Windows;
using Weltezo.Titan.Controllers;
using Weltezo.Acw.Titan;
using Weltezo.Titan.Controllers.Info;
using Weltezo.General.WpfControlLibrary;

namespace Weltezo.Screens.Touch.Controls.AttributeEditor.KeystoneControl
{
   public class BladeAndKeystoneEditorOption : AttributeEditorOption
   {

      public Dictionary<FixtureControlId, FixtureControlStateInfo> Controls { get; set; }

      public bool HasRotates { get; set; }

   }
}
