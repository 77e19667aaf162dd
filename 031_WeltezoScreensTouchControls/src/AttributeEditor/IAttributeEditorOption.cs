/*
 * One option a module offers in the attribute editor: owning module and option ids, label, and
 * width and maximise flags.
 */
namespace Weltezo.Screens.Touch.Controls.AttributeEditor
{
    public interface IAttributeEditorOption
    {
        string ModuleId { get; set; }

        string OptionId { get; set; }

        string Label { get; set; }

        bool Wide { get; set; }

        bool Maximised { get; set; }

        bool MaximiseAllowed { get; set; }
    }
}
