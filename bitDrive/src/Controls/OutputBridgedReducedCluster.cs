using System.Windows;
using DataModels;

namespace Controls
{
    //--------------------
    // class OutputBridgedReducedCluster
    //--------------------
    /// <summary>
    /// The strip of a bridged output: the OutputReducedCluster of the primary channel, which also
    /// carries the channel bridged to it. The device drives both from the primary's settings.
    /// </summary>
    public class OutputBridgedReducedCluster : OutputReducedCluster
    {
        //--------------------
        // Define bindable properties
        //--------------------
        public static readonly DependencyProperty OutputBridgedChannelProperty =
            DependencyProperty.Register("OutputBridgedChannel", typeof(COutputChannel), typeof(OutputBridgedReducedCluster),
            new FrameworkPropertyMetadata());

        //--------------------
        // OutputBridgedChannel: COutputChannel
        //--------------------
        public COutputChannel OutputBridgedChannel
        {
            get => (COutputChannel)GetValue(OutputBridgedChannelProperty);
            set => SetValue(OutputBridgedChannelProperty, value);
        }

        //--------------------
        // Class constructors
        //--------------------
        static OutputBridgedReducedCluster()
        {
            // A separate style key lets the bridged strip use its own template when it is not
            // given a style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(OutputBridgedReducedCluster), new FrameworkPropertyMetadata(typeof(OutputBridgedReducedCluster)));
        }

        //--------------------
        // Function to draw the control
        //--------------------
        protected override void DrawControl()
        {
            // The base draw runs first; the wider side borders then mark the strip as bridged.
            base.DrawControl();

            if (PART_OuterBorder != null)
                PART_OuterBorder.BorderThickness = new Thickness(6, 1, 6, 4);
        }
    }
}
