/*
 * Limits the formatter to the network message types, their lists and arrays, primitives and
 * strings; any other type name, or one that cannot be resolved, throws and stops deserialization.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

class MessageBinder : SerializationBinder {
    private static readonly HashSet<Type> allowedTypes = new HashSet<Type> {
        typeof(AskName),
        typeof(CNN),
        typeof(Disconnect),
        typeof(AskPosition),
        typeof(UpdateEveryoneElse),
        typeof(TransformInfo),
        typeof(Name),
        typeof(NameAndID),
        typeof(List<NameAndID>),
        typeof(List<TransformInfo>),
        typeof(NameAndID[]),
        typeof(TransformInfo[])
    };

    public override Type BindToType(string assemblyName, string typeName) {
        // Resolves the name read from the stream in the named assembly; null means the type was
        // not found.
        Type type = Type.GetType(typeName + ", " + assemblyName);
        if (type == null || !(allowedTypes.Contains(type) || type.IsPrimitive || type == typeof(string))) {
            throw new SerializationException("Unexpected message type: " + typeName);
        }
        return type;
    }
}
