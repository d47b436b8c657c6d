/*
 * Adds a bindable bridged output channel to the mixer cluster and keeps all of the base class's
 * slider building and editing; after each base draw it changes only the outer border's thickness.
 */
using System.Windows;
using DataModels;
using DataInterfaces;

namespace Controls
{
    //--------------------
    // class MixerBridgedCluster
    //--------------------
    public class MixerBridgedCluster : MixerCluster, INotifyDataChanged
    {
        //--------------------
        // Define bindable properties
        //--------------------
        public static readonly DependencyProperty OutputBridgedChannelProperty =
            DependencyProperty.Register("OutputBridgedChannel", typeof(COutputChannel), typeof(MixerBridgedCluster),
            new FrameworkPropertyMetadata());

        //--------------------
        // OutputBridgedChannel: COutputChannel
        //--------------------
        public COutputChannel OutputBridgedChannel
        {
            // No change callback is registered, so setting the bridged channel does not trigger a
            // redraw.
            get => (COutputChannel)GetValue(OutputBridgedChannelProperty);
            set => SetValue(OutputBridgedChannelProperty, value);
        }

        //--------------------
        // Class constructors
        //--------------------
        static MixerBridgedCluster()
        {
            // Its own style key lets this type use a template separate from MixerCluster's.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MixerBridgedCluster), new FrameworkPropertyMetadata(typeof(MixerBridgedCluster)));
        }

        //--------------------
        // Default class constructor
        //--------------------
        public MixerBridgedCluster() : base()
        {
            // While either value is null the base DrawControl adds no sliders.
            OutputChannel = null;
            Mixer = null;
        }

        //--------------------
        // Function triggered after complete XAML initialization
        //--------------------
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }

        //--------------------
        // Function to draw the control
        //--------------------
        protected override void DrawControl()
        {
            base.DrawControl();

            // Runs after the base draw so that this thickness wins; the border is found in the
            // base OnApplyTemplate and stays null until the template is applied.
            if (PART_OuterBorder != null)
                PART_OuterBorder.BorderThickness = new Thickness(6, 1, 6, 4);
        }
    }
}
