/*
 * A command that carries a device name as UTF-8 bytes, capped at 80 bytes when it is constructed.
 * Its Id comes from CommandId.DeviceName, and Data re-encodes the stored string on every read.
 * Equality, hashing, printing and copying are written out by hand, and each first defers to the
 * Command base before adding the name.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace ConfigurationApp.Models.AncData
{
    public record DeviceNameCommand : Command
    {
        private readonly string deviceName;

        protected override Type EqualityContract => typeof(DeviceNameCommand);

        public string DeviceName
        {
            get { return deviceName; }
        }

        public override byte Id => (byte)CommandId.DeviceName;

        /// <summary>
        /// A new array is encoded on each access. For example, "Cam A" yields 5 bytes.
        /// </summary>
        public override IReadOnlyList<byte> Data => Encoding.UTF8.GetBytes(this.DeviceName);

        public DeviceNameCommand(string deviceName)
        {
            // The limit counts UTF-8 bytes, not characters. Twenty-seven three-byte characters
            // make 81 bytes and are rejected. A null name throws from GetBytes before the check
            // runs.
            var len = Encoding.UTF8.GetBytes(deviceName).Length;
            if (len > 80)
                throw new ArgumentException("Device Name must be 80 bytes or fewer in UTF-8 encoding.", nameof(deviceName));
            this.deviceName = deviceName;
        }

        /// <summary>
        /// Decoding goes through the public constructor, so a payload longer than 80 bytes throws
        /// ArgumentException here too.
        /// </summary>
        internal static DeviceNameCommand FromBytes(byte[] data)
        {
            return new DeviceNameCommand(Encoding.UTF8.GetString(data));
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("DeviceNameCommand { ");
            if (PrintMembers(sb))
                sb.Append(' ');
            sb.Append('}');
            return sb.ToString();
        }

        protected override bool PrintMembers(StringBuilder builder)
        {
            if (base.PrintMembers(builder))
                builder.Append(", ");
            builder.Append("DeviceName = ");
            builder.Append(DeviceName);
            return true;
        }

        /// <summary>
        /// Mixes the base hash with the name's hash, so commands that differ only by name usually
        /// hash differently.
        /// </summary>
        public override int GetHashCode() =>
            base.GetHashCode() * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.deviceName);

        public virtual bool Equals(DeviceNameCommand other) =>
            ReferenceEquals(this, other)
            || base.Equals(other) && EqualityComparer<string>.Default.Equals(this.deviceName, other.deviceName);

        /// <summary>
        /// Copy constructor used by with-expressions. It copies the name reference after the base
        /// copies its own state.
        /// </summary>
        protected DeviceNameCommand(DeviceNameCommand original)
            : base(original) => this.deviceName = original.deviceName;
    }
}
