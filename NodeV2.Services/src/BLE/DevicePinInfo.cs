/*
 * Packs and unpacks a fixed six-byte PIN message made of two single bytes followed by two 16-bit
 * values, which BinaryWriter and BinaryReader handle in little-endian order. ToBytes and FromBytes
 * mirror each other, so any change to field order or width must be made in both.
 */
using System.IO;

namespace NodeV2.Services.BLE
{
    public enum PinMessageType : byte
    {
        None = 0,
        LoginRequest,
        LoginChallengeRequest,
        LoginChallengeResponse,
        LoginChallengeResult,
        ChangePinRequest,
        ChangePinChallengeRequest,
        ChangePinChallengeResponse,
        ChangePinChallengeResult,
    };

    public struct DevicePinInfo
    {
        public byte packetType;
        public byte result;
        public ushort randomNumber;
        public ushort pin;

        public byte[] ToBytes()
        {
            var packet = new MemoryStream();
            using var writer = new BinaryWriter(packet);

            writer.Write(packetType);
            writer.Write(result);
            writer.Write(randomNumber);
            writer.Write(pin);

            return packet.ToArray();
        }

        public static DevicePinInfo FromBytes(byte[] bytes)
        {
            // Throws EndOfStreamException when given fewer than six bytes; any bytes past the
            // sixth are ignored.
            using var reader = new BinaryReader(new MemoryStream(bytes));
            return new DevicePinInfo
            {
                packetType = reader.ReadByte(),
                result = reader.ReadByte(),
                randomNumber = reader.ReadUInt16(),
                pin = reader.ReadUInt16()
            };
        }
    };
}
