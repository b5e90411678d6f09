/*
 * Attribute holding one default value of any type, set by its constructor and read through Value.
 */
using System;

namespace Belsavel.Core {
    public class S8ServerDefaultValueAttribute : Attribute {

        public S8ServerDefaultValueAttribute(object defaultValue) {
            Value = defaultValue;
        }

        public object Value { get; private set; }
    }
}
