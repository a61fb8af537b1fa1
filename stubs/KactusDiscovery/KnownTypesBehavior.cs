// Part of the KactusDiscovery stand-in, used by the stand-in application server too. Mono's WCF
// leaves an operation's [ServiceKnownType] types out of the serializers of synchronous operations,
// so an object[] carried in an object slot can be neither written nor read; this behaviour hands
// them to every serializer it creates, as .NET Framework does.
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel.Description;

namespace KactusDiscovery
{
    public class KnownTypesBehavior : DataContractSerializerOperationBehavior
    {
        private readonly OperationDescription operation;

        public KnownTypesBehavior(OperationDescription operation) : base(operation)
        {
            this.operation = operation;
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            var types = new List<Type>(knownTypes);
            foreach (var known in operation.KnownTypes)
                if (!types.Contains(known)) types.Add(known);
            return base.CreateSerializer(type, name, ns, types);
        }

        /// <summary>
        /// Puts the behaviour on every operation of the contract; call it before the channel or
        /// the host opens.
        /// </summary>
        public static void Apply(ContractDescription contract)
        {
            foreach (var operation in contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new KnownTypesBehavior(operation));
            }
        }
    }
}
