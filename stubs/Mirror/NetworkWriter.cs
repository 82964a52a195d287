// Stand-in for Mirror (networking library): NetworkWriter / NetworkReader and their pools. A real little-endian
// byte serializer: primitives, strings, Unity structs, enums, arrays/lists, network objects by netId and the
// public fields of other structs/classes (what the weaver's generated writers would write). Unity objects that
// are not spawned travel as a handle into this process's table (host mode: server and client share a process).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace Mirror
{
    public class NetworkWriter
    {
        byte[] buffer = new byte[256];
        int depth;
        public int Position;

        public void Reset() { Position = 0; }

        public byte[] ToArray()
        {
            var data = new byte[Position];
            Array.Copy(buffer, data, Position);
            return data;
        }

        void Ensure(int count)
        {
            if (Position + count <= buffer.Length) return;
            Array.Resize(ref buffer, Math.Max(buffer.Length * 2, Position + count));
        }

        public void WriteBytes(byte[] data, int offset, int count)
        {
            Ensure(count);
            Array.Copy(data, offset, buffer, Position, count);
            Position += count;
        }

        public void WriteByte(byte value) { Ensure(1); buffer[Position++] = value; }
        public void WriteSByte(sbyte value) { WriteByte((byte)value); }
        public void WriteBool(bool value) { WriteByte(value ? (byte)1 : (byte)0); }
        public void WriteShort(short value) { WriteBytes(BitConverter.GetBytes(value), 0, 2); }
        public void WriteUShort(ushort value) { WriteBytes(BitConverter.GetBytes(value), 0, 2); }
        public void WriteInt(int value) { WriteBytes(BitConverter.GetBytes(value), 0, 4); }
        public void WriteUInt(uint value) { WriteBytes(BitConverter.GetBytes(value), 0, 4); }
        public void WriteLong(long value) { WriteBytes(BitConverter.GetBytes(value), 0, 8); }
        public void WriteULong(ulong value) { WriteBytes(BitConverter.GetBytes(value), 0, 8); }
        public void WriteFloat(float value) { WriteBytes(BitConverter.GetBytes(value), 0, 4); }
        public void WriteDouble(double value) { WriteBytes(BitConverter.GetBytes(value), 0, 8); }

        /// <summary>Length-prefixed UTF-8; length 0 means null, otherwise byte count + 1.</summary>
        public void WriteString(string value)
        {
            if (value == null) { WriteUShort(0); return; }
            byte[] data = Encoding.UTF8.GetBytes(value);
            WriteUShort(checked((ushort)(data.Length + 1)));
            WriteBytes(data, 0, data.Length);
        }

        public void WriteVector2(Vector2 value) { WriteFloat(value.x); WriteFloat(value.y); }

        public void WriteNetworkIdentity(NetworkIdentity value)
        {
            uint netId = value ? value.netId : 0u;
            WriteUInt(netId);
            // For an unspawned identity, with netId 0, a 4-byte process-local handle follows.
            // Mirror writes only the 0, and it reads back as null.
            if (netId == 0) WriteInt(value ? LocalObjects.Handle(value) : 0);
        }

        public void WriteNetworkBehaviour(NetworkBehaviour value)
        {
            uint netId = value ? value.netId : 0u;
            WriteUInt(netId);
            if (netId != 0) WriteByte(value.ComponentIndex);
            else WriteInt(value ? LocalObjects.Handle(value) : 0);
        }

        public void WriteGameObject(GameObject value)
        {
            NetworkIdentity identity = value ? value.GetComponent<NetworkIdentity>() : null;
            if (identity) { WriteNetworkIdentity(identity); return; }
            // Mirror writes only netId 0, with a warning, for a GameObject that has no
            // NetworkIdentity, and it reads back as null. Here a local handle follows, so the same
            // object reads back.
            WriteUInt(0u);
            WriteInt(value ? LocalObjects.Handle(value) : 0);
        }

        public void Write<T>(T value) { WriteObject(typeof(T), value); }

        /// <summary>Writes a value of the declared type the way the weaver's generated writer for it would.</summary>
        public void WriteObject(Type type, object value)
        {
            // Enums go out as 8-byte longs whatever their underlying type. Mirror's weaver writes
            // the underlying type, for example 4 bytes for an int enum, so the byte layout here
            // differs from Mirror's.
            if (type == typeof(bool)) WriteBool((bool)value);
            else if (type == typeof(byte)) WriteByte((byte)value);
            else if (type == typeof(sbyte)) WriteSByte((sbyte)value);
            else if (type == typeof(short)) WriteShort((short)value);
            else if (type == typeof(ushort)) WriteUShort((ushort)value);
            else if (type == typeof(int)) WriteInt((int)value);
            else if (type == typeof(uint)) WriteUInt((uint)value);
            else if (type == typeof(long)) WriteLong((long)value);
            else if (type == typeof(ulong)) WriteULong((ulong)value);
            else if (type == typeof(float)) WriteFloat((float)value);
            else if (type == typeof(double)) WriteDouble((double)value);
            else if (type == typeof(char)) WriteUShort((char)value);
            else if (type == typeof(string)) WriteString((string)value);
            else if (type.IsEnum) WriteLong(Convert.ToInt64(value));
            else if (type == typeof(GameObject)) WriteGameObject((GameObject)value);
            else if (typeof(NetworkIdentity).IsAssignableFrom(type)) WriteNetworkIdentity((NetworkIdentity)value);
            else if (typeof(NetworkBehaviour).IsAssignableFrom(type)) WriteNetworkBehaviour((NetworkBehaviour)value);
            else if (typeof(UnityEngine.Object).IsAssignableFrom(type))
            {
                var obj = (UnityEngine.Object)value;
                WriteInt(obj ? LocalObjects.Handle(obj) : 0);
            }
            else if (type.IsArray)
            {
                var array = (Array)value;
                WriteInt(array == null ? -1 : array.Length);
                if (array != null) foreach (object e in array) WriteObject(type.GetElementType(), e);
            }
            else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)value;
                WriteInt(list == null ? -1 : list.Count);
                if (list != null) foreach (object e in list) WriteObject(type.GetGenericArguments()[0], e);
            }
            else if (Nullable.GetUnderlyingType(type) is Type inner)
            {
                WriteBool(value != null);
                if (value != null) WriteObject(inner, value);
            }
            else
            {
                if (!type.IsValueType)
                {
                    WriteBool(value != null);
                    if (value == null) return;
                }
                if (++depth > 32) throw new InvalidOperationException($"NetworkWriter: {type} nests too deep (a reference cycle?)");
                try { foreach (FieldInfo field in SerializedFields(type)) WriteObject(field.FieldType, field.GetValue(value)); }
                finally { depth--; }
            }
        }

        internal static FieldInfo[] SerializedFields(Type type)
        {
            var result = new List<FieldInfo>();
            foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public))
                if (!f.IsNotSerialized && !f.IsInitOnly) result.Add(f);
            return result.ToArray();
        }
    }

    public class NetworkWriterPooled : NetworkWriter, IDisposable
    {
        public void Dispose() { NetworkWriterPool.Return(this); }
    }

    public static class NetworkWriterPool
    {
        static readonly Stack<NetworkWriterPooled> pool = new Stack<NetworkWriterPooled>();

        public static NetworkWriterPooled Get()
        {
            NetworkWriterPooled writer = pool.Count > 0 ? pool.Pop() : new NetworkWriterPooled();
            writer.Reset();
            return writer;
        }

        public static void Return(NetworkWriterPooled writer)
        {
            if (writer != null && !pool.Contains(writer)) pool.Push(writer);
        }
    }

    public class NetworkReader
    {
        ArraySegment<byte> buffer;
        public int Position;

        public NetworkReader(byte[] bytes) { buffer = new ArraySegment<byte>(bytes); }

        public int Remaining { get { return buffer.Count - Position; } }

        ArraySegment<byte> Take(int count)
        {
            if (Remaining < count) throw new System.IO.EndOfStreamException("ReadBytes out of range: " + count + " from " + Remaining);
            var result = new ArraySegment<byte>(buffer.Array, buffer.Offset + Position, count);
            Position += count;
            return result;
        }

        public byte ReadByte() { return Take(1).Array[buffer.Offset + Position - 1]; }
        public sbyte ReadSByte() { return (sbyte)ReadByte(); }
        public bool ReadBool() { return ReadByte() != 0; }
        public short ReadShort() { var s = Take(2); return BitConverter.ToInt16(s.Array, s.Offset); }
        public ushort ReadUShort() { var s = Take(2); return BitConverter.ToUInt16(s.Array, s.Offset); }
        public int ReadInt() { var s = Take(4); return BitConverter.ToInt32(s.Array, s.Offset); }
        public uint ReadUInt() { var s = Take(4); return BitConverter.ToUInt32(s.Array, s.Offset); }
        public long ReadLong() { var s = Take(8); return BitConverter.ToInt64(s.Array, s.Offset); }
        public ulong ReadULong() { var s = Take(8); return BitConverter.ToUInt64(s.Array, s.Offset); }
        public float ReadFloat() { var s = Take(4); return BitConverter.ToSingle(s.Array, s.Offset); }
        public double ReadDouble() { var s = Take(8); return BitConverter.ToDouble(s.Array, s.Offset); }

        public string ReadString()
        {
            ushort size = ReadUShort();
            if (size == 0) return null;
            var s = Take(size - 1);
            return Encoding.UTF8.GetString(s.Array, s.Offset, s.Count);
        }

        public Vector2 ReadVector2() { return new Vector2(ReadFloat(), ReadFloat()); }
        public Vector3 ReadVector3() { return new Vector3(ReadFloat(), ReadFloat(), ReadFloat()); }
        public Color ReadColor() { return new Color(ReadFloat(), ReadFloat(), ReadFloat(), ReadFloat()); }

        public NetworkIdentity ReadNetworkIdentity()
        {
            uint netId = ReadUInt();
            // This stub has no NetworkClient.spawned table. Every netId is looked up in
            // NetworkServer.spawned, where a Mirror client would use its own table.
            if (netId != 0) return NetworkServer.spawned.TryGetValue(netId, out var identity) ? identity : null;
            return LocalObjects.Get(ReadInt()) as NetworkIdentity;
        }

        public NetworkBehaviour ReadNetworkBehaviour()
        {
            uint netId = ReadUInt();
            if (netId == 0) return LocalObjects.Get(ReadInt()) as NetworkBehaviour;
            byte index = ReadByte();
            if (!NetworkServer.spawned.TryGetValue(netId, out var identity) || identity == null) return null;
            NetworkBehaviour[] behaviours = identity.NetworkBehaviours;
            return index < behaviours.Length ? behaviours[index] : null;
        }

        public GameObject ReadGameObject()
        {
            uint netId = ReadUInt();
            if (netId != 0) return NetworkServer.spawned.TryGetValue(netId, out var identity) && identity ? identity.gameObject : null;
            return LocalObjects.Get(ReadInt()) as GameObject;
        }

        public T Read<T>() { return (T)ReadObject(typeof(T)); }

        /// <summary>Reads back what NetworkWriter.WriteObject wrote for the same declared type.</summary>
        public object ReadObject(Type type)
        {
            if (type == typeof(bool)) return ReadBool();
            if (type == typeof(byte)) return ReadByte();
            if (type == typeof(sbyte)) return ReadSByte();
            if (type == typeof(short)) return ReadShort();
            if (type == typeof(ushort)) return ReadUShort();
            if (type == typeof(int)) return ReadInt();
            if (type == typeof(uint)) return ReadUInt();
            if (type == typeof(long)) return ReadLong();
            if (type == typeof(ulong)) return ReadULong();
            if (type == typeof(float)) return ReadFloat();
            if (type == typeof(double)) return ReadDouble();
            if (type == typeof(char)) return (char)ReadUShort();
            if (type == typeof(string)) return ReadString();
            if (type.IsEnum) return Enum.ToObject(type, ReadLong());
            if (type == typeof(GameObject)) return ReadGameObject();
            if (typeof(NetworkIdentity).IsAssignableFrom(type)) return ReadNetworkIdentity();
            if (typeof(NetworkBehaviour).IsAssignableFrom(type))
            {
                NetworkBehaviour nb = ReadNetworkBehaviour();
                return type.IsInstanceOfType(nb) ? nb : null;
            }
            if (typeof(UnityEngine.Object).IsAssignableFrom(type))
            {
                object obj = LocalObjects.Get(ReadInt());
                return type.IsInstanceOfType(obj) ? obj : null;
            }
            if (type.IsArray)
            {
                int length = ReadInt();
                if (length < 0) return null;
                Array array = Array.CreateInstance(type.GetElementType(), length);
                for (int i = 0; i < length; i++) array.SetValue(ReadObject(type.GetElementType()), i);
                return array;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                int count = ReadInt();
                if (count < 0) return null;
                var list = (IList)Activator.CreateInstance(type);
                for (int i = 0; i < count; i++) list.Add(ReadObject(type.GetGenericArguments()[0]));
                return list;
            }
            if (Nullable.GetUnderlyingType(type) is Type inner)
                return ReadBool() ? ReadObject(inner) : null;
            if (!type.IsValueType && !ReadBool()) return null;
            object value = type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true)
                : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
            foreach (FieldInfo field in NetworkWriter.SerializedFields(type)) field.SetValue(value, ReadObject(field.FieldType));
            return value;
        }
    }

    /// <summary>Handles for Unity objects that have no netId; valid inside this process only.</summary>
    static class LocalObjects
    {
        /// <summary>
        /// Slot 0 holds null, so handle 0 decodes as null. The table keeps every object it has
        /// handed out until NetworkServer.Shutdown calls Clear.
        /// </summary>
        static readonly List<object> objects = new List<object> { null };
        static readonly Dictionary<object, int> handles = new Dictionary<object, int>(ReferenceEqualityComparer.Instance);

        public static int Handle(object obj)
        {
            if (obj == null) return 0;
            if (!handles.TryGetValue(obj, out int handle))
            {
                handle = objects.Count;
                objects.Add(obj);
                handles[obj] = handle;
            }
            return handle;
        }

        public static object Get(int handle)
        {
            if (handle <= 0 || handle >= objects.Count) return null;
            object obj = objects[handle];
            return obj is UnityEngine.Object o && !o ? null : obj;
        }

        public static void Clear() { objects.RemoveRange(1, objects.Count - 1); handles.Clear(); }
    }
}
