/*
 * Every SetUserAttribute overload the base driver protocol offers, for string, bool and ushort
 * values, ends in the same private raise call, so subscribers to one event see all attribute
 * changes whatever their type.
 */
using System;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.Common.BasicDriver;
using Janus.Crestron.BeltaLin;

namespace ExtensionSolution
{
    /// <summary>
    /// The extension's protocol: each user attribute the host sets is raised as UserAttributeChanged.
    /// </summary>
    public class ExtensionProtocol : ABaseDriverProtocol
    {
        /// <summary>
        /// Only one value field is set in each event, the one matching the overload that was
        /// called, next to the attribute id.
        /// </summary>
        public event EventHandler<UserAttributesEventArgs> UserAttributeChanged;

        public ExtensionProtocol(ISerialTransport trans, byte id) : base(trans, id)
        {
        }

        public override void SetUserAttribute(string attributeId, string attributeValue)
        {
            raise(new UserAttributesEventArgs { attributeId = attributeId, stringAttributeValue = attributeValue });
        }

        public override void SetUserAttribute(string attributeId, bool attributeValue)
        {
            raise(new UserAttributesEventArgs { attributeId = attributeId, boolAttributeValue = attributeValue });
        }

        public override void SetUserAttribute(string attributeId, ushort attributeValue)
        {
            // A ushort widens to the int field without loss, since 0 to 65535 fits in an int.
            raise(new UserAttributesEventArgs { attributeId = attributeId, intAttributeValue = attributeValue });
        }

        private void raise(UserAttributesEventArgs args)
        {
            // With no subscriber the attribute is dropped without error.
            if (UserAttributeChanged != null) UserAttributeChanged(this, args);
        }
    }
}
