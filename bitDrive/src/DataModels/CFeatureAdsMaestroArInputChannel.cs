/*
 * Holds an input channel's name and a float sensitivity that cannot be changed after construction.
 * The parameterless constructor gives an empty name and 0; Clone builds a new object with the same
 * two values.
 */
namespace DataModels
{
    #region CFeatureAdsMaestroArInputChannel
    public class CFeatureAdsMaestroArInputChannel : DataInterfaces.IFeatureAdsMaestroArInputChannel, DataInterfaces.IData
    {
        //==========================================================================================================
        //================================= XML DEFINED PROPERTIES =================================================
        //==========================================================================================================
        public string Name { get; private set; }
        public float Sensitivity { get; private set; }

        //==========================================================================================
        // CONSTRUCTORS
        //==========================================================================================
        public CFeatureAdsMaestroArInputChannel()
        {
            this.Name = string.Empty;
            this.Sensitivity = 0.0f;
        }

        public CFeatureAdsMaestroArInputChannel(string name, float sensitivity)
        {
            this.Name = name;
            this.Sensitivity = sensitivity;
        }

        public DataInterfaces.IData Clone()
        {
            // Name is a string and Sensitivity a float, both immutable, so copying the two values
            // is enough to give the clone full independence.
            return new CFeatureAdsMaestroArInputChannel(this.Name, this.Sensitivity);
        }
    }
    #endregion
}
