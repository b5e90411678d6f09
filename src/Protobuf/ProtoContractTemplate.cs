/*
 * Attribute for classes or structs that carries a dynamic flag. The flag is false by default and
 * fixed once constructed.
 */
using System;

namespace Belsavel.Core.Protobuf {
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class ProtoContractTemplate : Attribute {

        public ProtoContractTemplate() {
            IsDynamic = false;
        }

        public ProtoContractTemplate(bool isDynamic) {
            IsDynamic = isDynamic;
        }

        public bool IsDynamic { get; private set; }
    }
}
