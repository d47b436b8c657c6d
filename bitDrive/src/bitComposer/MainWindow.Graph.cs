/*
 * Draws the frequency-response graph of the main window and fills the sound-system panel from
 * `deviceConfiguration`. `InitGraph` builds the axes, the grid and one plot per output channel.
 * `UpdateGraph` then decides which channel plots are visible from zone membership, bridging and
 * selection, draws them, and stacks them. Every curve converts the angular frequencies in
 * `wpoints` to Hz using the device sampling rate, and converts magnitudes to dB. The EQ sections
 * of the current output are shown as pinpoint markers kept in `eqSectionsPinpoints`; these are
 * created, moved, restyled and removed here, and `eqPrevSectionPinpoint` tracks the highlighted
 * one. Memories, zones, output channels and sections are all 1-based, so each is read at its
 * number or key minus one.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Controls;
using DataInterfaces;
using DataModels;

namespace bitComposer
{
    public partial class MainWindow
    {
        #region Graph Methods

        /// <summary>
        /// Refreshes visibility, stacking order and data of the channel plots, then redraws the
        /// selected EQ section curve and the section markers. It must run after `InitGraph`,
        /// because it indexes `plots` in parallel with `OutputChannels` and
        /// `GraphControl.SelectedOutputs`.
        /// </summary>
        private void UpdateGraph()
        {
            // Collects the channel keys stored in the `BridgeConfiguration` of bridged channels in
            // the current zone. The channels with those keys get no curve of their own.
            List<int> CollectionDrivenChannelKeys = new List<int>();

            // Nothing is drawn until a configuration is loaded, its channels exist and `InitGraph`
            // has created the plots.
            if (deviceConfiguration == null)
            {
                return;
            }

            if (deviceConfiguration.OutputChannels == null)
            {
                return;
            }

            if (plots == null)
            {
                return;
            }


            for (int i = 0; i < deviceConfiguration.OutputChannels.Length; i++)
            {
                // A channel counts only when bridging is available to it, its bridge is not off,
                // and the current zone references its key.
                if ((deviceConfiguration.OutputChannels[i].BridgeConfiguration != COutputChannel.BRIDGE_NOT_AVAILABLE) && (deviceConfiguration.OutputChannels[i].Bridge != COutputChannel.BRIDGE_OFF) && (deviceConfiguration.Zones[ZoneControl.CurrentZone - 1].ZoneOutputChannelRefs.Contains(deviceConfiguration.OutputChannels[i].Key)))
                {
                    CollectionDrivenChannelKeys.Add(deviceConfiguration.OutputChannels[i].BridgeConfiguration);
                }
            }


            // The visibility checks run in order: not in the zone, then named by a bridged
            // channel, then selected or current. Only a channel that passes the first two and is
            // selected or current is shown and redrawn; every other channel is collapsed.
            for (int i = 0; i < deviceConfiguration.OutputChannels.Length; i++)
            {
                if (!deviceConfiguration.Zones[ZoneControl.CurrentZone - 1].ZoneOutputChannelRefs.Contains(deviceConfiguration.OutputChannels[i].Key))
                {
                    plots[i].Visibility = System.Windows.Visibility.Collapsed;
                }
                else if (CollectionDrivenChannelKeys.Contains(deviceConfiguration.OutputChannels[i].Key))
                {
                    plots[i].Visibility = System.Windows.Visibility.Collapsed;
                }
                else if (GraphControl.SelectedOutputs[i] || (IORoutingControl.CurrentOutputChannel == deviceConfiguration.OutputChannels[i].Key))
                {
                    plots[i].Visibility = System.Windows.Visibility.Visible;
                    // Each visible channel is raised in turn, so after this loop the last visible
                    // one sits on top.
                    SetPlotOutputOnTop(i);
                    DrawOutputGraph(i);
                }
                else
                {
                    plots[i].Visibility = System.Windows.Visibility.Collapsed;
                }
            }


            // A current output channel of 0 means none is chosen. Otherwise its key minus one is
            // used as the plot index, and it is raised again so it ends above the other visible
            // curves.
            if (IORoutingControl.CurrentOutputChannel > 0)
            {
                SetPlotOutputOnTop(IORoutingControl.CurrentOutputChannel - 1);
                DrawOutputGraph(IORoutingControl.CurrentOutputChannel - 1);
            }

            // The section curve and markers are redrawn last, after the channel plots, so they
            // reflect the current memory and output.
            DrawEqSectionGraph(EqualizerControl.SelectedSection);

            DrawSectionsPinpoints();

        }

        /// <summary>
        /// Sets the z-order from top down: all section markers, then the plot at `index`, then the
        /// other channel plots, then the EQ section curve, then the sum curve. The reference
        /// curve's z-index is not touched here.
        /// </summary>
        private void SetPlotOutputOnTop(int index)
        {

            if (eqSectionsPinpoints != null)
            {
                for (int i = 0; i < eqSectionsPinpoints.Length; i++)
                {
                    Panel.SetZIndex(eqSectionsPinpoints[i], int.MaxValue);
                }
            }

            for (int i = 0; i < plots.Length; i++)
            {
                if (i == index)
                {
                    Panel.SetZIndex(plots[i], int.MaxValue - 1);
                }
                else
                {
                    Panel.SetZIndex(plots[i], int.MaxValue - 2);
                }
            }

            // Requires `InitGraph` to have created both plots.
            Panel.SetZIndex(eqSectionPlot!, int.MaxValue - 3);
            Panel.SetZIndex(sumPlot!, int.MaxValue - 4);

        }

        /// <summary>
        /// Clears every scale and plot from the graph and rebuilds them for the current channel
        /// count. It returns early without clearing anything when no configuration or channel list
        /// exists.
        /// </summary>
        private void InitGraph()
        {

            if (deviceConfiguration == null)
            {
                return;
            }

            if (deviceConfiguration.OutputChannels == null)
            {
                return;
            }
            
            GraphControl.Graph.ClearBottomScalesHorizontal();
            GraphControl.Graph.ClearLeftScalesVertical();
            GraphControl.Graph.ClearRightScalesVertical();
            GraphControl.Graph.ClearPlots();

            // The frequency axis is logarithmic between `MIN_FREQUENCY` and `MAX_FREQUENCY`, and
            // the vertical axis is linear in dB between `MIN_DB` and `MAX_DB`. The grid below uses
            // the same ranges so its lines match the rulers.
            scaleHorizontal = new GraphTools.ScaleHorizontalRuler()
            {
                IsLogarithmic = true,
                Minimum = MIN_FREQUENCY,
                Maximum = MAX_FREQUENCY,
                Foreground = (Brush)FindResource("Qualenia.Graph.Foreground"),
                Background = Brushes.Transparent,
                Height = 30,
                FontSize = 12,
                FontWeight = FontWeights.DemiBold
            };

            scaleVertical = new GraphTools.ScaleVerticalRuler()
            {
                IsLogarithmic = false,
                Minimum = MIN_DB,
                Maximum = MAX_DB,
                Foreground = (Brush)FindResource("Qualenia.Graph.Foreground"),
                Background = Brushes.Transparent,
                FontSize = 12,
                FontWeight = FontWeights.DemiBold,
            };


            GraphControl.Graph.AddBottomScaleHorizontal(scaleHorizontal);
            GraphControl.Graph.AddLeftScaleVertical(scaleVertical);

            // Plot `i` belongs to output channel `i` and takes that channel's paint colour. Plots
            // start hidden until `UpdateGraph` shows them.
            plots = new GraphTools.PlotLines[deviceConfiguration.OutputChannels.Length];

            for (int i = 0; i < deviceConfiguration.OutputChannels.Length; i++)
            {
                plots[i] = new GraphTools.PlotLines()
                {
                    BorderBrush = PaintHelper.PaintToSolidBrush(deviceConfiguration.OutputChannels[i].Paint),
                    BorderThickness = 4,
                    ScaleMode = GraphTools.ScaleModes.LogX,
                    Visibility = System.Windows.Visibility.Hidden
                };
            }


            // The sum curve gets a white fill at 0.2 opacity and no border brush of its own.
            sumPlot = new GraphTools.PlotLines()
            {
                BorderThickness = 4,
                FillBrush = new SolidColorBrush() { Color = System.Windows.Media.Colors.White, Opacity = 0.2 },
                ScaleMode = GraphTools.ScaleModes.LogX,
                Visibility = System.Windows.Visibility.Hidden
            };

            eqSectionPlot = new GraphTools.PlotLines()
            {
                BorderBrush = (Brush)FindResource("Qualenia.Graph.Foreground"),
                BorderThickness = 4,
                ScaleMode = GraphTools.ScaleModes.LogX,
                Visibility = System.Windows.Visibility.Hidden,
                PlotDashStyle = DashStyles.Dash,

            };

            // The reference curve is created and added here, but no method in this part writes its
            // data.
            referenceCurvePlot = new GraphTools.PlotLines()
            {
                BorderBrush = (Brush)FindResource("Qualenia.White.Foreground"),
                BorderThickness = 4,
                FillBrush = new SolidColorBrush() { Color = System.Windows.Media.Colors.Transparent },
                ScaleMode = GraphTools.ScaleModes.LogX,
                Visibility = System.Windows.Visibility.Hidden,
                PlotDashStyle = DashStyles.Dash,

            };


            graphGrid = new GraphTools.GraphGrid()
            {
                Foreground = (Brush)FindResource("Qualenia.Graph.Foreground"),
                Background = Brushes.Transparent,
                ThicknessGrid = 3,
                ScaleTypeX = GraphTools.GraphGridScaleType.Logarithmic,
                ScaleTypeY = GraphTools.GraphGridScaleType.Linear,
                MinValueX = MIN_FREQUENCY,
                MaxValueX = MAX_FREQUENCY,
                MinValueY = MIN_DB,
                MaxValueY = MAX_DB
            };

            // Channel plots are added first, then the sum, section and reference curves, then the
            // grid. Stacking is later overridden by `SetPlotOutputOnTop`.
            for (int i = 0; i < deviceConfiguration.OutputChannels.Length; i++)
            {
                GraphControl.Graph.AddPlot(plots[i]);
            }

            GraphControl.Graph.AddPlot(sumPlot);
            GraphControl.Graph.AddPlot(eqSectionPlot);
            GraphControl.Graph.AddPlot(referenceCurvePlot);
            GraphControl.Graph.AddGrid(graphGrid);


        }

        /// <summary>
        /// Asks every channel to redraw. `DrawOutputGraph` itself skips channels that are neither
        /// selected nor current.
        /// </summary>
        private void DrawOutputsGraph()
        {
            if (deviceConfiguration == null)
            {
                return;
            }

            if (deviceConfiguration.OutputChannels == null)
            {
                return;
            }

            for (int i = 0; i < deviceConfiguration.OutputChannels.Length; i++)
            {
                DrawOutputGraph(i);
            }
        }

        /// <summary>
        /// Computes a channel's combined response point by point as crossover magnitude times EQ
        /// magnitude, in the current memory, converted to dB. For example, crossover 0.5 and EQ 2
        /// give 1, which is 0 dB; crossover 0.5 alone gives about −6.02 dB.
        /// </summary>
        private void DrawOutputGraph(int indexOutput)
        {

            if (GraphControl.SelectedOutputs == null)
            {
                return;
            }

            // Both responses must exist before any point is written.
            if ((deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, indexOutput].FrequencyResponse == null) || (deviceConfiguration.Equalizers[deviceConfiguration.Device.CurrentMemory - 1, indexOutput].FrequencyResponse == null))
            {
                return;
            }

            // Both responses must have exactly one value per entry of `wpoints`. Otherwise the
            // plot keeps its previous data.
            if ((wpoints.Length != deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, indexOutput].FrequencyResponse!.Length) || (wpoints.Length != deviceConfiguration.Equalizers[deviceConfiguration.Device.CurrentMemory - 1, indexOutput].FrequencyResponse!.Length))
            {
                return;
            }

            // Only a selected channel, or the channel whose key equals the current output channel,
            // is redrawn.
            if (!GraphControl.SelectedOutputs[indexOutput] && (deviceConfiguration.OutputChannels[indexOutput].Key != IORoutingControl.CurrentOutputChannel))
            {
                return;
            }

            for (int i = 0; i < wpoints.Length; i++)
            {
                double mag = 1;

                if (deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, indexOutput].FrequencyResponse != null)
                {
                    mag *= deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, indexOutput].FrequencyResponse![i].Magnitude;
                }

                if (deviceConfiguration.Equalizers[deviceConfiguration.Device.CurrentMemory - 1, indexOutput].FrequencyResponse != null)
                {
                    mag *= deviceConfiguration.Equalizers[deviceConfiguration.Device.CurrentMemory - 1, indexOutput].FrequencyResponse![i].Magnitude;
                }


                double valuedB = 20 * Math.Log10(mag);
                // `wpoints` holds angular frequencies in radians per sample, so w/π scaled by half
                // the sampling rate gives Hz. For example, at 48000 Hz, w = π/2 becomes 0.5 ×
                // 24000 = 12000 Hz.
                double freqHz = wpoints[i] / Math.PI * CDevice.GetSamplingFrequencyHz(deviceConfiguration.Device.SamplingFrequency) / 2;

                // Assigns by index, so the plot's data collection must already hold an entry for
                // each point.
                plots![indexOutput].DataCollection[i] = new Point(freqHz, valuedB);
            }
        }

        /// <summary>
        /// Draws the summed response of all selected channels, and only when the sum display is
        /// switched on. Linkwitz-Riley crossovers are summed by magnitude, other crossovers by
        /// complex value, and EQ gains are added in dB, each weighted by its channel's crossover
        /// magnitude.
        /// </summary>
        private void DrawSumGraph()
        {
            if (!GraphControl.SelectedSum)
            {
                return;
            }

            if (sumPlot == null || GraphControl.SelectedOutputs == null)
            {
                return;
            }

            // The accumulators restart at every frequency point, so each point is summed on its
            // own across the selected channels.
            for (int i = 0; i < wpoints.Length; i++)
            {
                Complex complex = new Complex(0, 0);

                double magHigh = 0;
                double magLow = 0;

                for (int n = 0; n < deviceConfiguration.OutputChannels.Length; n++)
                {
                    if (GraphControl.SelectedOutputs[n])
                    {
                        // When the crossover response is null, `?.Length` yields null, and the
                        // comparison with an int is then unequal. So channels with no crossover
                        // response are skipped, as are those of the wrong length.
                        if ((wpoints.Length != deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, n].FrequencyResponse?.Length))
                        {
                            continue;
                        }

                        if (deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, n].FrequencyResponse != null)
                        {
                            if (deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, n].Name == (byte)CCrossover.CrossoverNames.LinkwitzRiley)
                            {
                                magLow += deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, n].FrequencyResponse![i].Magnitude;
                            }
                            else
                            {
                                complex += deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, n].FrequencyResponse![i];
                            }
                        }

                        if (deviceConfiguration.Equalizers[deviceConfiguration.Device.CurrentMemory - 1, n].FrequencyResponse != null)
                        {
                            // The EQ gain in dB is scaled by the crossover magnitude at the same
                            // point, so an EQ boost counts less where the crossover attenuates.
                            // For example, +6.02 dB (EQ magnitude 2) at crossover magnitude 0.5
                            // adds 3.01 dB.
                            magHigh += (20 * Math.Log10(deviceConfiguration.Equalizers[deviceConfiguration.Device.CurrentMemory - 1, n].FrequencyResponse![i].Magnitude)) * deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, n].FrequencyResponse![i].Magnitude;
                        }
                    }
                }

                // The crossover parts combine as |complex sum| plus the Linkwitz-Riley magnitudes
                // before conversion to dB, and the weighted EQ dB total is then added. For
                // example, two non-Linkwitz-Riley channels at 0.5+0i sum to 1, which is 0 dB
                // before EQ.
                double value = 20 * Math.Log10(complex.Magnitude + magLow) + magHigh;
                double freq = wpoints[i] / Math.PI * CDevice.GetSamplingFrequencyHz(deviceConfiguration.Device.SamplingFrequency) / 2;

                sumPlot!.DataCollection[i + 1] = new Point(freq, value);

            }
        }

        /// <summary>
        /// Plots the magnitude of one EQ section in dB, only when section display is on and the
        /// section's response matches `wpoints` in length.
        /// </summary>
        private void DrawEqSectionGraph(BiquadSection? section)
        {
            double res;
            double value;
            double freqHz;
            Complex complex;

            if (!GraphControl.SelectedSection)
            {
                return;
            }

            if (section == null)
            {
                return;
            }

            if (section.FrequencyResponse == null)
            {
                return;
            }

            if (wpoints.Length != section.FrequencyResponse.Length)
            {
                return;
            }

            for (int i = 0; i < wpoints.Length; i++)
            {
                res = 1;
                complex = section.FrequencyResponse[i];
                // This is the complex magnitude √(re² + im²). For example, 0+1i has magnitude 1,
                // which plots as 0 dB.
                res *= Math.Sqrt(Math.Pow(complex.Real, 2) + Math.Pow(complex.Imaginary, 2));

                value = 20 * Math.Log10(res);
                freqHz = wpoints[i] / Math.PI * CDevice.GetSamplingFrequencyHz(deviceConfiguration.Device.SamplingFrequency) / 2;
                eqSectionPlot!.DataCollection[i] = new Point(freqHz, value);
            }
        }

        /// <summary>
        /// Builds one marker for each EQ section of the current output channel in the current
        /// memory, and adds each marker to the graph. Replacing the array does not remove earlier
        /// markers from the graph; `DestroySectionsPinpoints` removes those from the current array,
        /// so it has to run before this call.
        /// </summary>
        private void CreateSectionsPinpoints()
        {
            GraphTools.DataRect dataView;
            double freqMin;
            double freqMax;
            double valueMin;
            double valueMax;

            // A source and an output channel of at least 1 are needed, because the equalizer is
            // looked up with the output channel minus one.
            if (deviceConfiguration.Device.CurrentSource < 1 || IORoutingControl.CurrentOutputChannel < 1)
            {
                return;
            }

            // The marker data range runs from the first to the last entry of `wpoints` in Hz, and
            // across the dB limits. For example, at 48000 Hz with a last entry of π, `freqMax` is
            // 24000.
            freqMin = wpoints[0] / Math.PI * CDevice.GetSamplingFrequencyHz(deviceConfiguration.Device.SamplingFrequency) / 2;
            freqMax = wpoints[wpoints.Length - 1] / Math.PI * CDevice.GetSamplingFrequencyHz(deviceConfiguration.Device.SamplingFrequency) / 2;
            valueMin = MIN_DB;
            valueMax = MAX_DB;

            dataView = new(freqMin, valueMin, freqMax - freqMin, valueMax - valueMin);

            // Later methods index this array by section key minus one, which assumes section keys
            // run 1..N in order.
            eqSectionsPinpoints = new GraphTools.PinpointMarker[deviceConfiguration.Equalizers[deviceConfiguration.Device.CurrentMemory - 1, IORoutingControl.CurrentOutputChannel - 1].Sections.Length];

            for (int i = 0; i < eqSectionsPinpoints.Length; i++)
            {
                eqSectionsPinpoints[i] = new GraphTools.PinpointMarker()
                {
                    FillBrush = new SolidColorBrush() { Color = System.Windows.Media.Colors.Gray, Opacity = 0.5 },
                    BorderThickness = 2,
                    ScaleMode = GraphTools.ScaleModes.LogX,
                    Shape = GraphTools.PinpointMarker.PinpointMarkerShape.Ellipse,
                    Width = 10,
                    Height = 10,
                    Visibility = (deviceConfiguration.Equalizers[deviceConfiguration.Device.CurrentMemory - 1, IORoutingControl.CurrentOutputChannel - 1].Sections[i].Type == (byte)BiquadSection.SectionTypes.Flat ? System.Windows.Visibility.Hidden : System.Windows.Visibility.Visible)
                };

                // First- and second-order all-pass sections are drawn with the all-pass shapes and
                // a white border. Other types are drawn as ellipses with a background-colored
                // border.
                if (deviceConfiguration.Equalizers[deviceConfiguration.Device.CurrentMemory - 1, IORoutingControl.CurrentOutputChannel - 1].Sections[i].Type == (byte)BiquadSection.SectionTypes.AllPass1st)
                {
                    eqSectionsPinpoints[i].Shape = GraphTools.PinpointMarker.PinpointMarkerShape.AllPass1;
                    eqSectionsPinpoints[i].BorderBrush = (Brush)FindResource("Qualenia.White.Foreground");
                }
                else if (deviceConfiguration.Equalizers[deviceConfiguration.Device.CurrentMemory - 1, IORoutingControl.CurrentOutputChannel - 1].Sections[i].Type == (byte)BiquadSection.SectionTypes.AllPass2nd)
                {
                    eqSectionsPinpoints[i].Shape = GraphTools.PinpointMarker.PinpointMarkerShape.AllPass2;
                    eqSectionsPinpoints[i].BorderBrush = (Brush)FindResource("Qualenia.White.Foreground");
                }
                else
                {
                    eqSectionsPinpoints[i].Shape = GraphTools.PinpointMarker.PinpointMarkerShape.Ellipse;
                    eqSectionsPinpoints[i].BorderBrush = (Brush)FindResource("Qualenia.Main.Background");
                }

                eqSectionsPinpoints[i].DataView = dataView;
                // Each marker holds exactly one point, (frequency, gain). Later updates overwrite
                // entry 0 in place.
                eqSectionsPinpoints[i].DataCollection.Clear();

                eqSectionsPinpoints[i].DataCollection.Add(new Point(
                    (double)deviceConfiguration.Equalizers[deviceConfiguration.Device.CurrentMemory - 1, IORoutingControl.CurrentOutputChannel - 1].Sections[i].Frequency,
                    (double)deviceConfiguration.Equalizers[deviceConfiguration.Device.CurrentMemory - 1, IORoutingControl.CurrentOutputChannel - 1].Sections[i].Gain));

                GraphControl.Graph.AddPlot(eqSectionsPinpoints[i]);
            }
            // After a rebuild, no marker is treated as highlighted.
            eqPrevSectionPinpoint = null;
        }
        /// <summary>
        /// Recomputes the same data range as `CreateSectionsPinpoints` and assigns it to every
        /// marker. Points and styles are left unchanged.
        /// </summary>
        private void UpdateSectionsPinpoints()
        {
            double freqMin;
            double freqMax;
            double valueMin;
            double valueMax;
            GraphTools.DataRect dataView;

            if (eqSectionsPinpoints == null)
            {
                return;
            }

            freqMin = wpoints[0] / Math.PI * CDevice.GetSamplingFrequencyHz(deviceConfiguration.Device.SamplingFrequency) / 2;
            freqMax = wpoints[wpoints.Length - 1] / Math.PI * CDevice.GetSamplingFrequencyHz(deviceConfiguration.Device.SamplingFrequency) / 2;
            valueMin = MIN_DB;
            valueMax = MAX_DB;

            dataView = new(freqMin, valueMin, freqMax - freqMin, valueMax - valueMin);

            for (int i = 0; i < eqSectionsPinpoints.Length; i++)
            {
                eqSectionsPinpoints[i].DataView = dataView;
            }
        }

        /// <summary>
        /// Removes the markers from the graph but keeps the array, so other methods still find and
        /// update these markers.
        /// </summary>
        private void DestroySectionsPinpoints()
        {
            if (eqSectionsPinpoints != null)
            {
                for (int i = 0; i < eqSectionsPinpoints.Length; i++)
                {
                    GraphControl.Graph.RemovePlot(eqSectionsPinpoints[i]);
                }
            }
        }

        /// <summary>
        /// Re-applies visibility, style and position to every marker from the equalizer of the
        /// current output channel in the current memory.
        /// </summary>
        private void DrawSectionsPinpoints()
        {
            if (eqSectionsPinpoints == null)
            {
                return;
            }

            if (IORoutingControl.CurrentOutputChannel < 1)
            {
                return;
            }

            CEqualizer equalizer = deviceConfiguration!.Equalizers[deviceConfiguration.Device.CurrentMemory - 1, IORoutingControl.CurrentOutputChannel - 1];

            for (int i = 0; i < equalizer.Sections.Length; i++)
            {
                BiquadSection section = equalizer.Sections[i];

                // A marker is hidden for a flat section, or when the current output channel is not
                // in the current zone.
                if ((section.Type == (byte)BiquadSection.SectionTypes.Flat) || (!deviceConfiguration.Zones[ZoneControl.CurrentZone - 1].ZoneOutputChannelRefs.Contains(deviceConfiguration.OutputChannels[IORoutingControl.CurrentOutputChannel - 1].Key)))
                {
                    // The marker is chosen by section key minus one, not by the loop index.
                    eqSectionsPinpoints![section.Key - 1].Visibility = System.Windows.Visibility.Hidden;
                }
                else
                {
                    eqSectionsPinpoints![section.Key - 1].Visibility = System.Windows.Visibility.Visible;

                }

                // The selected section takes the channel's colour: a gradient border for ellipses
                // and a colour fill at 0.5 opacity. All-pass shapes keep a white border in every
                // case. Unselected sections get a gray fill and a background-coloured border.
                if (EqualizerControl.SelectedSection != null)
                {
                    if (section.Key == EqualizerControl.SelectedSection.Key)
                    {
                        if (IORoutingControl.CurrentOutputChannel > 0)
                        {
                            if (section.Type == (byte)BiquadSection.SectionTypes.AllPass1st)
                            {
                                eqSectionsPinpoints[section.Key - 1].Shape = GraphTools.PinpointMarker.PinpointMarkerShape.AllPass1;
                                eqSectionsPinpoints[section.Key - 1].BorderBrush = (Brush)FindResource("Qualenia.White.Foreground");
                            }
                            else if (section.Type == (byte)BiquadSection.SectionTypes.AllPass2nd)
                            {
                                eqSectionsPinpoints[section.Key - 1].Shape = GraphTools.PinpointMarker.PinpointMarkerShape.AllPass2;
                                eqSectionsPinpoints[section.Key - 1].BorderBrush = (Brush)FindResource("Qualenia.White.Foreground");
                            }
                            else
                            {
                                eqSectionsPinpoints[section.Key - 1].Shape = GraphTools.PinpointMarker.PinpointMarkerShape.Ellipse;
                                eqSectionsPinpoints[section.Key - 1].BorderBrush = deviceConfiguration.OutputChannels![IORoutingControl.CurrentOutputChannel - 1].Paint.PaintToLinearGradientBrush();
                            }
                            eqSectionsPinpoints[section.Key - 1].FillBrush = new SolidColorBrush() { Color = deviceConfiguration.OutputChannels![IORoutingControl.CurrentOutputChannel - 1].Paint.PaintToColor(), Opacity = 0.5 }
                            ;
                        }
                    }
                    else
                    {
                        if (section.Type == (byte)BiquadSection.SectionTypes.AllPass1st)
                        {
                            eqSectionsPinpoints[section.Key - 1].Shape = GraphTools.PinpointMarker.PinpointMarkerShape.AllPass1;
                            eqSectionsPinpoints[section.Key - 1].BorderBrush = (Brush)FindResource("Qualenia.White.Foreground");
                        }
                        else if (section.Type == (byte)BiquadSection.SectionTypes.AllPass2nd)
                        {
                            eqSectionsPinpoints[section.Key - 1].Shape = GraphTools.PinpointMarker.PinpointMarkerShape.AllPass2;
                            eqSectionsPinpoints[section.Key - 1].BorderBrush = (Brush)FindResource("Qualenia.White.Foreground");
                        }
                        else
                        {
                            eqSectionsPinpoints[section.Key - 1].Shape = GraphTools.PinpointMarker.PinpointMarkerShape.Ellipse;
                            eqSectionsPinpoints[section.Key - 1].BorderBrush = (Brush)FindResource("Qualenia.Main.Background");
                        }

                        eqSectionsPinpoints[section.Key - 1].FillBrush = new SolidColorBrush() { Color = System.Windows.Media.Colors.Gray, Opacity = 0.5 };
                    }
                }
                else
                {

                    if (section.Type == (byte)BiquadSection.SectionTypes.AllPass1st)
                    {
                        eqSectionsPinpoints[section.Key - 1].Shape = GraphTools.PinpointMarker.PinpointMarkerShape.AllPass1;
                        eqSectionsPinpoints[section.Key - 1].BorderBrush = (Brush)FindResource("Qualenia.White.Foreground");
                    }
                    else if (section.Type == (byte)BiquadSection.SectionTypes.AllPass2nd)
                    {
                        eqSectionsPinpoints[section.Key - 1].Shape = GraphTools.PinpointMarker.PinpointMarkerShape.AllPass2;
                        eqSectionsPinpoints[section.Key - 1].BorderBrush = (Brush)FindResource("Qualenia.White.Foreground");
                    }
                    else
                    {
                        eqSectionsPinpoints[section.Key - 1].Shape = GraphTools.PinpointMarker.PinpointMarkerShape.Ellipse;
                        eqSectionsPinpoints[section.Key - 1].BorderBrush = (Brush)FindResource("Qualenia.Main.Background");
                    }

                    eqSectionsPinpoints[section.Key - 1].FillBrush = new SolidColorBrush() { Color = System.Windows.Media.Colors.Gray, Opacity = 0.5 };
                }

                // Moves the marker to the section's current frequency and gain.
                eqSectionsPinpoints[section.Key - 1].DataCollection[0] = new Point(section.Frequency, section.Gain);
            }
        }

        /// <summary>
        /// Updates a single section's marker after that section changes, then restyles the
        /// highlight through `SetLayoutSectionPinpoint`. It does nothing when there is no section
        /// or no marker array.
        /// </summary>
        private void DrawSectionPinpoint(BiquadSection? section)
        {
            if (section != null && eqSectionsPinpoints != null)
            {
                if (section.Type == (byte)BiquadSection.SectionTypes.Flat)
                {
                    eqSectionsPinpoints![section.Key - 1].Visibility = System.Windows.Visibility.Hidden;
                }
                else
                {
                    eqSectionsPinpoints![section.Key - 1].Visibility = System.Windows.Visibility.Visible;
                }

                eqSectionsPinpoints[section.Key - 1].DataCollection[0] = new Point(section.Frequency, section.Gain);

                SetLayoutSectionPinpoint(section);
            }
        }

        /// <summary>
        /// Moves the highlight to the marker of `section`. Highlight colours are applied only when
        /// an output channel is current, but `eqPrevSectionPinpoint` is updated either way.
        /// </summary>
        private void SetLayoutSectionPinpoint(BiquadSection? section)
        {
            if (section == null)
            {
                return;
            }

            // This is true only when a previous marker exists and it is this section's marker. The
            // marker is then restyled in place, because the section type may have changed.
            if (eqPrevSectionPinpoint?.Equals(eqSectionsPinpoints![section.Key - 1]) == true)
            {
                if (IORoutingControl.CurrentOutputChannel > 0)
                {
                    if (section.Type == (byte)BiquadSection.SectionTypes.AllPass1st)
                    {
                        eqSectionsPinpoints[section.Key - 1].Shape = GraphTools.PinpointMarker.PinpointMarkerShape.AllPass1;
                        eqSectionsPinpoints[section.Key - 1].BorderBrush = (Brush)FindResource("Qualenia.White.Foreground");
                    }
                    else if (section.Type == (byte)BiquadSection.SectionTypes.AllPass2nd)
                    {
                        eqSectionsPinpoints[section.Key - 1].Shape = GraphTools.PinpointMarker.PinpointMarkerShape.AllPass2;
                        eqSectionsPinpoints[section.Key - 1].BorderBrush = (Brush)FindResource("Qualenia.White.Foreground");
                    }
                    else
                    {
                        eqSectionsPinpoints[section.Key - 1].Shape = GraphTools.PinpointMarker.PinpointMarkerShape.Ellipse;
                        eqSectionsPinpoints[section.Key - 1].BorderBrush = deviceConfiguration.OutputChannels![IORoutingControl.CurrentOutputChannel - 1].Paint.PaintToLinearGradientBrush();
                    }
                    eqSectionsPinpoints[section.Key - 1].FillBrush = new SolidColorBrush() { Color = deviceConfiguration.OutputChannels![IORoutingControl.CurrentOutputChannel - 1].Paint.PaintToColor(), Opacity = 0.5 };
                }
            }
            else
            {
                if (eqPrevSectionPinpoint != null)
                {
                    // The previous marker falls back to a gray fill. Its border returns to the
                    // background colour unless it has an all-pass shape, which keeps the white
                    // border.
                    if (eqPrevSectionPinpoint.Shape != GraphTools.PinpointMarker.PinpointMarkerShape.AllPass1 && eqPrevSectionPinpoint.Shape != GraphTools.PinpointMarker.PinpointMarkerShape.AllPass2)
                    {
                        eqPrevSectionPinpoint.BorderBrush = (Brush)FindResource("Qualenia.Main.Background");
                    }
                    eqPrevSectionPinpoint.FillBrush = new SolidColorBrush() { Color = System.Windows.Media.Colors.Gray, Opacity = 0.5 };
                }
                eqPrevSectionPinpoint = eqSectionsPinpoints![section.Key - 1];
                if (IORoutingControl.CurrentOutputChannel > 0)
                {
                    if (section.Type == (byte)BiquadSection.SectionTypes.AllPass1st)
                    {
                        eqSectionsPinpoints[section.Key - 1].Shape = GraphTools.PinpointMarker.PinpointMarkerShape.AllPass1;
                        eqSectionsPinpoints[section.Key - 1].BorderBrush = (Brush)FindResource("Qualenia.White.Foreground");
                    }
                    else if (section.Type == (byte)BiquadSection.SectionTypes.AllPass2nd)
                    {
                        eqSectionsPinpoints[section.Key - 1].Shape = GraphTools.PinpointMarker.PinpointMarkerShape.AllPass2;
                        eqSectionsPinpoints[section.Key - 1].BorderBrush = (Brush)FindResource("Qualenia.White.Foreground");
                    }
                    else
                    {
                        eqSectionsPinpoints[section.Key - 1].Shape = GraphTools.PinpointMarker.PinpointMarkerShape.Ellipse;
                        eqSectionsPinpoints[section.Key - 1].BorderBrush = deviceConfiguration.OutputChannels![IORoutingControl.CurrentOutputChannel - 1].Paint.PaintToLinearGradientBrush();
                    }
                    eqSectionsPinpoints[section.Key - 1].FillBrush = new SolidColorBrush() { Color = deviceConfiguration.OutputChannels![IORoutingControl.CurrentOutputChannel - 1].Paint.PaintToColor(), Opacity = 0.5 }; 
                }
            }
        }

        #endregion

        #region UI Methods

        /// <summary>
        /// Passes the current output channel to the graph control. EQ section controls are shown
        /// only when a source and an output are chosen, the current zone has channels, and that
        /// output's equalizer in the current memory is parametric.
        /// </summary>
        private void UpdateGraphSettings()
        {
            GraphControl.CurrentOutputChannel = IORoutingControl.CurrentOutputChannel;
            GraphControl.Refresh();

            if ((deviceConfiguration.Device.CurrentSource > 0) && (IORoutingControl.CurrentOutputChannel > 0) && (deviceConfiguration.Zones[ZoneControl.CurrentZone - 1].ZoneOutputChannelRefs.Count > 0))
            {
                if (deviceConfiguration.Equalizers[deviceConfiguration.Device.CurrentMemory - 1, IORoutingControl.CurrentOutputChannel - 1].Type == (byte)CEqualizer.EqualizerTypes.Parametric)
                {
                    GraphControl.ShowEqSection();
                }
                else
                {
                    GraphControl.HideEqSection();
                }
            }
            else
            {
                GraphControl.HideEqSection();
            }
        }

        /// <summary>
        /// Adds one sound-system element per channel that is enabled, in the current zone, and not
        /// named by another bridged channel's `BridgeConfiguration`. Items are only appended;
        /// nothing here clears earlier ones.
        /// </summary>
        private void UpdateSoundSystemItems()
        {
            // Despite its name, this list gathers every excluded key: disabled channels, channels
            // outside the zone, and bridge targets.
            List<int> CollectionDrivenChannelKeys = new();

            for (int i = 0; i < deviceConfiguration.OutputChannels.Length; i++)
            {
                if (deviceConfiguration.OutputChannels[i].IsEnabled == COutputChannel.OUTPUTCHANNEL_DISABLED || deviceConfiguration.OutputChannels[i].IsEnabled == COutputChannel.OUTPUTCHANNEL_ALWAYS_DISABLED)
                {
                    CollectionDrivenChannelKeys.Add(deviceConfiguration.OutputChannels[i].Key);
                }
                else if (!deviceConfiguration.Zones[ZoneControl.CurrentZone - 1].ZoneOutputChannelRefs.Contains(deviceConfiguration.OutputChannels[i].Key))
                {
                    CollectionDrivenChannelKeys.Add(deviceConfiguration.OutputChannels[i].Key);
                }
                else
                {
                    if ((deviceConfiguration.OutputChannels[i].BridgeConfiguration != COutputChannel.BRIDGE_NOT_AVAILABLE) && (deviceConfiguration.OutputChannels[i].Bridge != COutputChannel.BRIDGE_OFF))
                    {
                        CollectionDrivenChannelKeys.Add(deviceConfiguration.OutputChannels[i].BridgeConfiguration);
                    }
                }
            }

            for (int i = 0; i < deviceConfiguration.OutputChannels.Length; i++)
            {
                if (!CollectionDrivenChannelKeys.Contains(deviceConfiguration.OutputChannels[i].Key))
                {
                    // The crossover is read at the channel key minus one in the current memory.
                    // `InvertedPhase` is true for any nonzero `InvertPhase`.
                    SoundSystemElement soundsystemElement = new()
                    {
                        Number = deviceConfiguration.OutputChannels[i].Key.ToString(),
                        ProgressNumberUI = ChannelHelper.OutputChannelNumber(deviceConfiguration.OutputChannels[i].Key, deviceConfiguration.OutputChannels),
                        Description = deviceConfiguration.OutputChannels[i].Tag,
                        CrossoverFrequencies = SoundSystemPanel.GetItemCrossoverInfo(deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, deviceConfiguration.OutputChannels[i].Key - 1]),
                        InvertedPhase = (deviceConfiguration.Crossovers[deviceConfiguration.Device.CurrentMemory - 1, deviceConfiguration.OutputChannels[i].Key - 1].InvertPhase == 0 ? false : true),
                        Docking = Extensions.COutputChannelExtension.GetOutputChannelMapping(deviceConfiguration.OutputChannels[i], deviceConfiguration.Groups),
                        Pattern = Extensions.COutputChannelExtension.GetOutputLoudspeakerType(deviceConfiguration.OutputChannels[i]),
                        Paint = deviceConfiguration.OutputChannels[i].Paint.PaintToSolidBrush(),
                    };

                    SoundSystemControl.Items.Add(soundsystemElement);
                }
            }
        }

        #endregion

    }
}
