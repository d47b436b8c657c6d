/*
 * Shows an input delay, stored in samples, as milliseconds in the NumericUpDown template part, and
 * turns user edits back into samples. OnApplyTemplate finds the part and hooks its ValueChanged;
 * it and the SamplingFrequency setter refresh the step and the shown value. The isDataUpdating
 * flag, shared by setters and handlers, keeps values written by code from being handled as user
 * edits. An edit is clamped to the channel maximum, raised through DataChanged with the previous
 * snapshot, then sent through DelayInSamplesCommand.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using CommandRequest;
using Culture;
using DataInterfaces;
using DataModels;

namespace Controls
{
    public class InputDelayCluster : Control, ILanguage, INotifyDataChanged
    {
        public IInputChannel InputChannel
        {
            get => inputChannel;
            set
            {
                isDataUpdating = true;
                inputChannel = value;
                isDataUpdating = false;
            }
        }

        public CInputDelay InputDelay
        {
            get => inputDelay;
            set
            {
                isDataUpdating = true;
                inputDelay     = value;
                // Clones the value just assigned so prevInputDelay is a separate snapshot for
                // DataChanged; a null delay leaves the snapshot null.
                prevInputDelay = (CInputDelay)InputDelay?.Clone();
                isDataUpdating = false;
            }
        }

        public byte SamplingFrequency
        {
            get => samplingFrequency;
            set
            {
                samplingFrequency = value;
                // The step and the shown milliseconds both depend on the rate, so both are
                // recomputed.
                SetTimeTextStep();
                UpdateTimeText();
            }
        }
        
        public ILanguagePack LanguagePack
        {
            get => languagePack;
            set { languagePack = value; SetStrings(); }
        }

        public event DataChangedEventHandler DataChanged;
        public RelayCommand<CommandArgsInputDelayInSample> DelayInSamplesCommand;

        static InputDelayCluster()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(InputDelayCluster), new FrameworkPropertyMetadata(typeof(InputDelayCluster)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            PART_TimeText = Template.FindName("PART_TimeText", this) as NumericUpDown;
            if (PART_TimeText != null) { PART_TimeText.ValueChanged += OnTimeTextValueChanged; }
            SetTimeTextStep();
            UpdateTimeText();
            SetToolTips();
        }
        
        private void SetTimeTextStep()
        {
            if (PART_TimeText != null)
            {
                // One step is one sample period in milliseconds, e.g. 1 / 48000 Hz * 1000 =
                // 0.0208, rounded to 0.02.
                double step = Math.Round((double)(1f / CDevice.GetSamplingFrequencyHz(SamplingFrequency) * 1000f), 2);
                // At very high rates the rounding could yield 0, so the step is kept at no less
                // than 0.01.
                if (step < 0.01) { step = 0.01; }
                PART_TimeText.Step = step;
            }
        }

        private void SetStrings()
        {
            if (LanguagePack == null) { return; }
            SetToolTips();
        }
        
        private void SetToolTips() { }

        private void UpdateTimeText()
        {
            if (InputDelay == null || InputChannel == null) { return; }

            if (PART_TimeText != null)
            {
                isDataUpdating = true;
                // Samples to milliseconds, e.g. 96 samples / 48000 Hz * 1000 = 2 ms; the flag
                // keeps this write from reaching OnTimeTextValueChanged as an edit.
                PART_TimeText.Value = Math.Round((double)(InputDelay.DelayInSamples / CDevice.GetSamplingFrequencyHz(SamplingFrequency) * 1000f), PART_TimeText.DecimalPlaces);
                isDataUpdating = false;
            }
        }

        private void OnTimeTextValueChanged(object sender, double value)
        {
            if (isDataUpdating) { return; }
            isDataUpdating = true;
            if (InputDelay == null || InputChannel == null) { return; }
            // Milliseconds to samples, e.g. 2 ms * 48000 / 1000 = 96.
            float inputDelayInSamples = (float)(value * CDevice.GetSamplingFrequencyHz(SamplingFrequency) / 1000);
            if (inputDelayInSamples > InputChannel.MaximumDelayInSamples)
            {
                InputDelay.DelayInSamples = InputChannel.MaximumDelayInSamples;
            }
            else { InputDelay.DelayInSamples = inputDelayInSamples; }
            // Writes the stored, possibly clamped, delay back so the box shows the value actually
            // kept.
            PART_TimeText.Value = Math.Round((double)(InputDelay.DelayInSamples / CDevice.GetSamplingFrequencyHz(SamplingFrequency) * 1000f), PART_TimeText.DecimalPlaces);
            DataChanged?.Invoke(this, new DataChangedEventArgs(prevInputDelay, InputDelay));
            // Advances the snapshot so the next DataChanged reports this value as the previous
            // one.
            prevInputDelay.DelayInSamples = InputDelay.DelayInSamples;
            if (DelayInSamplesCommand != null)
            {
                CommandArgsInputDelayInSample args = new CommandArgsInputDelayInSample 
                { 
                    SourceRef = InputDelay.SourceRef, 
                    InputChannelRef = InputDelay.InputChannelRef, 
                    InputDelayInSamples = InputDelay.DelayInSamples 
                };
                // CanExecute is checked with null rather than with args.
                if (DelayInSamplesCommand.CanExecute(null))
                {
                    DelayInSamplesCommand.Execute(args);
                    // Blocks the calling thread for WAIT_DELAY_COMMAND_INMS milliseconds after
                    // each executed command.
                    System.Threading.Thread.Sleep((int)bitComposer.MainWindow.WAIT_DELAY_COMMAND_INMS);
                }
            }
            isDataUpdating = false;
        }

        private IInputChannel inputChannel;
        private CInputDelay inputDelay;
        private byte samplingFrequency;
        private ILanguagePack languagePack;
        /// <summary>
        /// True while code, not the user, is changing the delay or the displayed value.
        /// </summary>
        private bool isDataUpdating;
        private NumericUpDown PART_TimeText;
        private CInputDelay prevInputDelay;
    }
}
