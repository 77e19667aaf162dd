/*
 * Action that triggers run with named parameters; its TypeId names the factory that rebuilds it
 * from saved XML.
 */
namespace Weltezo.Menus.Triggers
{
    using System.Xml;
public interface ITriggerAction
    {
        void Run(params ActionParameter[] actionVariables);

        string TypeId
        {
            get;
        }

        void Save(XmlWriter writer);

        string Description
        {
            get;
            set;
        }
    }
}
