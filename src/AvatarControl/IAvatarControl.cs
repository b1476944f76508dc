using System;

namespace AvatarControl
{
    /// <summary>
    /// An avatar control that the avatar application finds by its AvatarControlFlag and drives.
    /// </summary>
    public interface IAvatarControl
    {
        String Vision { get; }
        String AvatarDataType { get; }
        String ControlType { get; }
        Boolean Enable { get; set; }
        void Initialize(Action<Boolean> finish);
        String UpdateData();
        void Uninitialize();
    }
}
