namespace DataInterfaces
{
    /// <summary>
    /// Copies the editable values between two elements of the same kind. The destination's
    /// IsCopyCompatible decides whether a copy is allowed; a refused copy changes nothing and
    /// returns false.
    /// </summary>
    public interface ICopyable
    {
        bool CopyFrom(ICopyable source);
        bool CopyTo(ICopyable destination);
        bool IsCopyCompatible(ICopyable sourceToCheck, ICopyable destinationToCheck);
    }
}
