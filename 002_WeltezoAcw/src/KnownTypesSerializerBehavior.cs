using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel.Description;

namespace Weltezo.Acw
{
    /// <summary>
    /// Hands an operation's known types ([ServiceKnownType]) to the serializers of its messages. Mono's WCF adds no
    /// serializer behavior of its own and passes an operation's known types on only when the operation is asynchronous.
    /// </summary>
    public class KnownTypesSerializerBehavior : DataContractSerializerOperationBehavior
    {
        readonly OperationDescription operation;

        public KnownTypesSerializerBehavior(OperationDescription operation) : base(operation)
        {
            this.operation = operation;
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return base.CreateSerializer(type, name, ns, knownTypes.Union(operation.KnownTypes).ToList());
        }

        /// <summary>
        /// Gives each operation of the endpoint that has no serializer behavior this one.
        /// </summary>
        public static void AddTo(ServiceEndpoint endpoint)
        {
            foreach (var operation in endpoint.Contract.Operations)
                if (operation.Behaviors.Find<DataContractSerializerOperationBehavior>() == null)
                    operation.Behaviors.Add(new KnownTypesSerializerBehavior(operation));
        }
    }
}
