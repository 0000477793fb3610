// Part of the stand-in for the NuGet package GrpcDotNetNamedPipes (not served here): turns the messages of a call
// into bytes and back through the method's marshallers, and gives the pipe's name on this OS, for NamedPipeChannel
// and NamedPipeServer.
using System;
using System.Buffers;
using Grpc.Core;

namespace GrpcDotNetNamedPipes
{
    internal static class Payload
    {
        /// <summary>
        /// The pipe's name on this OS. A pipe name may hold '/' (the engine's channel name does, on
        /// Linux), which the file name of a Unix domain socket cannot: there it becomes a backslash.
        /// </summary>
        public static string PipeName(string name) => OperatingSystem.IsWindows() ? name : name.Replace('/', '\\');

        public static byte[] Serialize<T>(Marshaller<T> marshaller, T message)
        {
            var context = new Writer();
            marshaller.ContextualSerializer(message, context);
            return context.Bytes;
        }

        public static T Deserialize<T>(Marshaller<T> marshaller, byte[] bytes) => marshaller.ContextualDeserializer(new Reader(bytes));

        private sealed class Writer : SerializationContext
        {
            private readonly ArrayBufferWriter<byte> buffer = new ArrayBufferWriter<byte>();

            public byte[] Bytes { get; private set; }

            public override void Complete(byte[] payload) => Bytes = payload;

            public override IBufferWriter<byte> GetBufferWriter() => buffer;

            public override void SetPayloadLength(int payloadLength)
            {
            }

            public override void Complete() => Bytes = buffer.WrittenSpan.ToArray();
        }

        private sealed class Reader : DeserializationContext
        {
            private readonly byte[] bytes;

            public Reader(byte[] bytes) => this.bytes = bytes;

            public override int PayloadLength => bytes.Length;

            public override byte[] PayloadAsNewBuffer() => (byte[])bytes.Clone();

            public override ReadOnlySequence<byte> PayloadAsReadOnlySequence() => new ReadOnlySequence<byte>(bytes);
        }
    }
}
