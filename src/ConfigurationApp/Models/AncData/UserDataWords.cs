/*
 * An ordered set of commands, serialized as one byte sequence made by concatenating each command's
 * own bytes in order. Record-style members are written by hand. Printing, hashing, equality and
 * the copy constructor all work on the stored list reference, not on the commands inside it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ConfigurationApp.Models.AncData
{
    public record UserDataWords
    {
        private readonly IReadOnlyList<Command> _commands;

        protected virtual Type EqualityContract => typeof(UserDataWords);

        public IReadOnlyList<Command> Commands
        {
            get { return _commands; }
        }

        public UserDataWords(IEnumerable<Command> commands)
        {
            // Copies the sequence into a new list, so later changes to the caller's collection do
            // not show up here.
            _commands = commands.ToList();
        }

        public UserDataWords(params Command[] commands)
        {
            // Keeps the given array itself. If the caller passed an array explicitly, later writes
            // to that array change Commands.
            _commands = commands;
        }

        /// <summary>
        /// An empty command list yields an empty array. Otherwise the bytes appear in list order
        /// with no separators.
        /// </summary>
        public byte[] GetBytes()
        {
            List<byte> buffer = [];
            foreach (var command in this.Commands)
            {
                buffer.AddRange(command.GetBytes());
            }

            return buffer.ToArray();
        }

        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("UserDataWords");
            stringBuilder.Append(" { ");
            if (PrintMembers(stringBuilder))
            {
                stringBuilder.Append(' ');
            }
            stringBuilder.Append('}');
            return stringBuilder.ToString();
        }

        protected virtual bool PrintMembers(StringBuilder builder)
        {
            System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
            builder.Append("Commands = ");
            builder.Append(this.Commands);
            return true;
        }

        public override int GetHashCode()
        {
            // The list is hashed through its own GetHashCode. For List and array instances that
            // reflects identity, not contents.
            return EqualityComparer<Type>.Default.GetHashCode(this.EqualityContract) * -1521134295
                + EqualityComparer<IReadOnlyList<Command>>.Default.GetHashCode(this._commands);
        }

        /// <summary>
        /// Commands are compared by the list's Equals. For List and array instances, two
        /// UserDataWords holding equal commands in different lists are therefore not equal.
        /// </summary>
        public virtual bool Equals(UserDataWords? other)
        {
            return (object)this == other 
                || (other is not null
                    && this.EqualityContract == other.EqualityContract
                    && EqualityComparer<IReadOnlyList<Command>>.Default.Equals(
                        this._commands,
                        other._commands));
        }

        protected UserDataWords(UserDataWords original)
        {
            // The copy shares the same list instance as the original.
            this._commands = original._commands;
        }
    }
}
