/*
 * Wraps a protobuf-net ValueMember so a caller can read or write that member on an instance by
 * reflection. At construction it resolves the member once, as a field or else a property of the
 * parent type.
 */
using ProtoBuf.Meta;
using System;
using System.Reflection;

namespace Belsavel.Core.Protobuf.Meta {
    public class MetaFieldInfo {
        private FieldInfo _fieldInfo = null;
        private PropertyInfo _propertyInfo = null;

        private ValueMember _protobufInfo;

        public MetaFieldInfo(ValueMember protobufInfo) {
            BindingFlags bindingFlags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
            // Public and non-public instance fields are searched first. A property is only looked
            // up when no field of that name exists, so at most one of the two is set.
            _fieldInfo = protobufInfo.ParentType.GetField(protobufInfo.Member.Name, bindingFlags);
            if (_fieldInfo == null) {
                _propertyInfo = protobufInfo.ParentType.GetProperty(protobufInfo.Member.Name, bindingFlags);
            }
            this._protobufInfo = protobufInfo;
        }

        public Type GetFieldType() {
            return _protobufInfo.MemberType;
        }

        public string GetFieldName() {
            return _protobufInfo.Member.Name;
        }

        public object GetValue(object obj) {
            if (_fieldInfo != null) {
                return _fieldInfo.GetValue(obj);
            }
            if (_propertyInfo != null) {
                return _propertyInfo.GetValue(obj, null);
            }
            // When neither a field nor a property matched, reads and writes throw
            // MissingFieldException instead of returning or ignoring a value.
            throw new MissingFieldException(obj.GetType().Name, this.GetFieldName());
        }

        public void SetValue(object obj, object value) {
            if (_fieldInfo != null) {
                _fieldInfo.SetValue(obj, value);
            } else if (_propertyInfo != null) {
                _propertyInfo.SetValue(obj, value, null);
            } else {
                throw new MissingFieldException(obj.GetType().Name, _protobufInfo.Member.Name);
            }
        }
    }
}
