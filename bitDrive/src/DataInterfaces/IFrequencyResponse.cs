using System.Numerics;

namespace DataProcessInterfaces
{
    /// <summary>
    /// A filter that evaluates its complex response at the angular frequencies WPoints
    /// (rad/sample) into FrequencyResponse.
    /// </summary>
    public interface IFrequencyResponse
    {
        double[] WPoints { get; set; }
        Complex[] FrequencyResponse { get; set; }
        bool EvaluateFrequencyResponse();
    }
}
