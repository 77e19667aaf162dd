/*
 * Contract for an attribute editor module: id, name, version and description text, plus a matcher
 * that groups the given controls and ghost controls into option groups. It also has a hook to
 * maximise or restore one option.
 */
namespace Weltezo.Screens.Touch.Controls.AttributeEditor
{
    using System.Collections.Generic;
    using Titan.Controllers.Info;

    public interface IAttributeModule
    {
        string Id { get; }

        string Name { get; }

        string Version { get; }

        string Description { get; }

        List<AttributeEditorOptionGroup> MatchControls(ICollection<FixtureControlStateInfo> controls, IEnumerable<FixtureControlStateInfo> ghostControls);

        void SetMaximized(IAttributeEditorOption option, bool maximize);
    }
}
