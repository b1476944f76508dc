using System;

namespace AvatarControl
{
    /// <summary>
    /// Names the avatar data type of a control; the host reads it to find the control for a type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class AvatarControlFlagAttribute : Attribute
    {
        public AvatarControlFlagAttribute(String avatarDataType)
        {
            AvatarDataType = avatarDataType;
        }

        public String AvatarDataType { get; }
    }
}
