namespace Extensions
{
    /// <summary>
    /// Keys of the device groups that place an output channel in the car (see
    /// COutputChannelExtension.GetOutputChannelPosition). A channel's position is the set of
    /// these groups that list it; GROUP_KEY_NONE is the group of the channels with no position.
    /// The subwoofer group is key 5, the group SubVolumePanel and FeatureVolatileDefaultPanel show.
    /// </summary>
    public static class CGroupExtension
    {
        public const byte GROUP_KEY_NONE = 1;
        public const byte GROUP_KEY_FRONT = 2;
        public const byte GROUP_KEY_REAR = 3;
        public const byte GROUP_KEY_LEFT = 4;
        public const byte GROUP_KEY_RIGHT = 7;
        public const byte GROUP_KEY_CENTER = 6;
        public const byte GROUP_KEY_SUBWOOFER = 5;
        public const byte GROUP_KEY_SURROUND = 8;
    }
}
