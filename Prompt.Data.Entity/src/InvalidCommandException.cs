/*
 * Defines the exception raised when a command fails. The failing command text is kept in the
 * message and in the Command property, and that property is also carried through binary
 * serialization so it survives a serialize and deserialize round trip.
 */
using System;
using System.Runtime.Serialization;

namespace Prompt.Data.Entity
{



    [Serializable]
    public class InvalidCommandException : Exception
    {

        public InvalidCommandException(string command)
            : this(command, null)
        {
        }

        public InvalidCommandException(string command, Exception innerException)
            : base(string.Format("An error occur while executing the command -> '{0}', see inner exception for detail.", command), innerException)
        {
            this.Command = command;
        }

        /// <summary>
        /// Reads Command back under the same nameof(Command) key that GetObjectData writes, so the
        /// two must keep matching.
        /// </summary>
        protected InvalidCommandException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            this.Command = info.GetString(nameof(Command));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue(nameof(Command), this.Command);
        }


        public string Command { get; private set; }


    }



}
