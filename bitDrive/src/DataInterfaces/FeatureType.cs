namespace DataInterfaces
{
    /// <summary>
    /// Feature ids, as listed by the device, that carry no feature data: DownloadFromDevice builds
    /// them from the id alone. The values lie apart from the ids of the data features (CFeature.FeatureType).
    /// </summary>
    public enum FeatureType : byte
    {
        Pair = 0x10,
        Linker = 0x20,
        Generator = 0x30
    }
}
