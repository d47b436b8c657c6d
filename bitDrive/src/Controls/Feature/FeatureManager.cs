/*
 * Opens one modal dialog per device feature and passes the dialog's changes on to the caller.
 * LoadFeature switches on Feature.Key and calls one of five handlers. The ON_OFF_DELAY and
 * VOLATILE_DEFAULT handlers cast the Feature model they were given. The ADS Maestro AR, DRCC and
 * VOCALlite handlers instead read raw bytes through LinkProtocol.GetFeatureData and parse them
 * into models. Every handler then builds a panel, puts it inside a DialogBase owned by Owner and
 * blocks in ShowDialog. While the dialog is open, DataChanged events from the panels are re-raised
 * through this control's DataChanged. If a handler's required inputs are missing, or the read or
 * parse fails, it returns without showing anything. DRCCsGetFwVersion is a static helper that
 * parses the same DRCC byte layout for serial numbers and firmware versions.
 */
namespace Controls.Feature
{
    using Culture;
    using System;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    #region FeatureManager
    /// <summary>
    /// Representa el gestor de features.
    /// </summary>
    public class FeatureManager : Control, ILanguage, DataInterfaces.INotifyDataChanged
    {
        #region Varibales

        /// <summary>
        /// Variable que almacena el Feature manejado
        /// </summary>
        DataModels.CFeature feature;

        /// <summary>
        /// Variable que almacena el Device
        /// </summary>
        DataModels.CDevice device;

        /// <summary>
        /// Variable que almacena los Sources
        /// </summary>
        DataModels.CSource[] sources;

        /// <summary>
        /// Variable que almacena los Memories
        /// </summary>
        DataModels.CMemory[] memories;

        /// <summary>
        /// Variable que almacena los Groups
        /// </summary>
        DataModels.CGroup[] groups;

        /// <summary>
        /// Variable que almacena los Zones
        /// </summary>
        DataModels.CZone[] zones;

        /// <summary>
        /// Variable que almacena el UserTuning
        /// </summary>
        DataModels.CUserTuning userTuning;

        /// <summary>
        /// Objeto que controla la selección del idioma
        /// </summary>
        ILanguagePack languagePack;

        /// <summary>
        /// Variable que almacena la ventana de trabajo
        /// </summary>
        Window owner;

        /// <summary>
        /// Se almacena los datos del feature OnOffDelay
        /// </summary>
        FeatureOnOffDelayPanel featureOnOffDelayPanel;

        /// <summary>
        /// Se almacena los datos del feature Volatile/Default
        /// </summary>
        FeatureVolatileDefaultPanel featureVolatileDefaultPanel;

        /// <summary>
        /// Se almacena los datos del feature AdsMaestroAr
        /// </summary>
        FeatureAdsMaestroArPanel featureAdsMaestroArPanel;

        /// <summary>
        /// Se almacena los datos del feature DRCC
        /// </summary>
        FeatureDrccPanel featureDrccPanel;

        /// <summary>
        /// Se almacena los datos del feature VOCALlite
        /// </summary>
        FeatureVocalLitePanel featureVocalLitePanel;

        /// <summary>
        /// Diálago base
        /// </summary>
        DialogBase dialogBase;

        #endregion Variables

        /// <summary>
        /// The feature keys the main window names its feature menu entries by (texts fea.2.N.0,
        /// the titles the feature dialogs below use). USER_TUNING is a key no device feature has.
        /// </summary>
        public enum FeatureKey : byte
        {
            /// <summary>
            /// Each member has the byte value of a CFeature.FeatureType, so it compares directly
            /// with Feature.Key. The member names differ from the feature types they alias; for
            /// example, QUALENIA_DRC_AC equals DRCC.
            /// </summary>
            CROSSOVER_LINKWITZ = (byte)DataModels.CFeature.FeatureType.ON_OFF_DELAY,
            DOLBYD = (byte)DataModels.CFeature.FeatureType.ADS_MAESTRO_AR,
            QUALENIA_DRC_AC = (byte)DataModels.CFeature.FeatureType.DRCC,
            EQUALIZER_VEQ = (byte)DataModels.CFeature.FeatureType.VOLATILE_DEFAULT,
            USER_TUNING = 0x05
        }

        #region Propiedades

        /// <summary>
        /// Obtiene o establece el Feature manejado
        /// </summary>
        public DataModels.CFeature Feature
        {
            // LoadFeature reads this to choose a handler, and the On/Off Delay and
            // Volatile/Default handlers cast it to their concrete model type.
            get { return feature; }
            set { feature = value; }
        }

        /// <summary>
        /// Obtiene o establece el Device
        /// </summary>
        public DataModels.CDevice Device
        {
            get { return device; }
            set { device = value; }
        }

        /// <summary>
        /// Obtiene o establece el array de fuentes del sistema configurado en el dispositivo
        /// </summary>
        public DataModels.CSource[] Sources
        {
            // Like Memories, Groups, Zones and UserTuning, this is only handed on to the
            // Volatile/Default and DRCC panels; this class never reads it itself.
            get { return sources; }
            set { sources = value; }
        }

        /// <summary>
        /// Obtiene o establece el array de memorias del sistema configurado en el dispositivo
        /// </summary>
        public DataModels.CMemory[] Memories
        {
            get { return memories; }
            set { memories = value; }
        }

        /// <summary>
        /// Obtiene o establece el array de grupos del sistema configurado en el dispositivo
        /// </summary>
        public DataModels.CGroup[] Groups
        {
            get { return groups; }
            set { groups = value; }
        }

        /// <summary>
        /// Obtiene o establece el array de zonas del sistema configurado en el dispositivo
        /// </summary>
        public DataModels.CZone[] Zones
        {
            get { return zones; }
            set { zones = value; }
        }

        /// <summary>
        /// Obtiene o establece el UserTuning
        /// </summary>
        public DataModels.CUserTuning UserTuning
        {
            get { return userTuning; }
            set { userTuning = value; }
        }

        /// <summary>
        /// Obtiene o establece objeto que maneja los cambios de idioma
        /// </summary>
        public ILanguagePack LanguagePack
        {
            // Every handler returns before building a dialog when this is null, because the dialog
            // title and button texts are looked up through it.
            get { return languagePack; }
            set { languagePack = value; }
        }

        /// <summary>
        /// Manejador del evento que se produce siempre que se generan nuevos datos
        /// </summary>
        public event DataInterfaces.DataChangedEventHandler DataChanged;

        /// <summary>
        /// Obtiene o establece delegado que ejecuta el comando cada vez que se cambia un campo en un tipo complejo
        /// </summary>
        public CommandRequest.RelayCommand<CommandRequest.CommandArgsFeatureSetField> FeatureFieldChangedCommand { get; set; }

        /// <summary>
        /// Obtiene o establece delegado que ejecuta el comando cada vez que se cambia el campo de datos del tipo
        /// </summary>
        public CommandRequest.RelayCommand<CommandRequest.CommandArgsFeatureSetData> FeatureDataChangedCommand { get; set; }

        /// <summary>
        /// Obtiene o establece el protocolo de comunicación
        /// </summary>
        public Link.LinkProtocol LinkProtocol { get; set; }

        /// <summary>
        /// Obtiene o establece la ventana de trabajo
        /// </summary>
        public Window Owner
        {
            // Used both as the dialog owner and as the place the panel styles are looked up with
            // FindResource, which throws if the key is missing.
            get { return owner; }
            set { owner = value; }
        }

        #endregion Propiedades

        #region Constructor

        /// <summary>
        /// Inicializa una nueva instancia de la clase <see cref="FeatureManager"/>
        /// </summary>
        public FeatureManager()
        {
            // Everything starts null, so LoadFeature does nothing until a caller assigns Feature
            // and the handlers' other inputs.
            this.Feature = null;

            Device = null;
            Sources = null;
            Memories = null;
            Groups = null;
            Zones = null;
            UserTuning = null;
        }

        #endregion Constructor

        /// <summary>
        /// Cargar la información del feature
        /// </summary>
        public void LoadFeature()
        {
            // A null Feature, or a key that matches none of the five cases, returns without
            // opening any dialog.
            if (Feature != null)
            {
                switch (Feature.Key)
                {
                    // The cases compare against FeatureType byte values, so Feature.Key must hold
                    // exactly one of those values to reach a handler.
                    case (byte)DataModels.CFeature.FeatureType.ON_OFF_DELAY:
                        {
                            TurnOnOffDelayClicked();
                            break;
                        }
                    case (byte)DataModels.CFeature.FeatureType.VOLATILE_DEFAULT:
                        {
                            VolatileDefaultClicked();
                            break;
                        }
                    case (byte)DataModels.CFeature.FeatureType.ADS_MAESTRO_AR:
                        {
                            AdsMaestroArClicked();
                            break;
                        }
                    case (byte)DataModels.CFeature.FeatureType.DRCC:
                        {
                            DrccClicked();
                            break;
                        }
                    case (byte)DataModels.CFeature.FeatureType.VOCAL_LITE:
                        {
                            VocalLiteClicked();
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Establece los datos en la pantalla del feature OnOffDelay
        /// </summary>
        private void TurnOnOffDelayClicked()
        {
            // Both commands are required even though this handler only passes them into the panel;
            // if any input is missing, no dialog is shown.
            if (Feature == null || LanguagePack == null || FeatureDataChangedCommand == null || FeatureFieldChangedCommand == null || Owner == null)
            {
                return;
            }

            // The cast assumes that Feature's runtime type is CFeatureOnOffDelay; any other type
            // throws InvalidCastException here.
            featureOnOffDelayPanel = new FeatureOnOffDelayPanel
            {
                FeatureOnOffDelay = (DataModels.CFeatureOnOffDelay)Feature,
                LanguagePack = LanguagePack,
                FeatureDataChangedCommand = FeatureDataChangedCommand,
                FeatureFieldChangedCommand = FeatureFieldChangedCommand,
                Style = (Style)Owner.FindResource("QualeniaFeatures.FeatureOnOffDelayStyle"),
            };

            // Called directly, before the panel is placed in the dialog, so that whatever the
            // panel prepares in its template step is ready before ShowDialog.
            featureOnOffDelayPanel.OnApplyTemplate();
            // The subscription makes the panel's change events reach this control's DataChanged
            // through FeatureDataChanged, for as long as the dialog is open.
            featureOnOffDelayPanel.DataChanged += FeatureDataChanged;

            // The dialog has a fixed 480 by 280 size with no autosizing, capped at the primary
            // screen's working area and centred on the screen.
            dialogBase = new DialogBase()
            {
                Owner = Owner,
                Width = 480,
                Height = 280,
                Autosize = DialogBase.AutosizeType.None,
                MaxHeight = SystemParameters.FullPrimaryScreenHeight,
                MaxWidth = SystemParameters.FullPrimaryScreenWidth,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Title = CultureManager.GetString(LanguagePack, "fea.2.1.0"),
                DialogBaseButtonsText = CultureManager.GetButtonsString(LanguagePack),
                DialogBaseButtons = DialogBase.DialogBaseVisibleButtons.OkCancel,
                IsToolTip = false,
                DialogContent = featureOnOffDelayPanel
            };

            // Evento que se produce cuando se acepta los cambios en el dialogo
            dialogBase.OkEvent += (ls, le) =>
            {
                // With OK, the panel commits its edits; Cancel below calls NotApplyChanges
                // instead, so only OK keeps the changes.
                featureOnOffDelayPanel.ApplyChanges();
            };
            // Evento que se produce cuando se cancela los cambios en el dialogo
            dialogBase.CancelEvent += (ls, le) =>
            {
                featureOnOffDelayPanel.NotApplyChanges();
            };

            // ShowDialog blocks until the dialog closes, so the unsubscribe below runs only after
            // OK, Cancel or close has been handled.
            dialogBase.ShowDialog();

            // Detaching here stops this panel instance from raising DataChanged through this
            // control once it is gone; the next call builds a fresh panel.
            featureOnOffDelayPanel.DataChanged -= FeatureDataChanged;
        }

        /// <summary>
        /// Establece los datos en la pantalla del feature Volatile/Default
        /// </summary>
        public void VolatileDefaultClicked()
        {
            // This handler is public and repeats the full input check, so calling it directly
            // without going through LoadFeature is also guarded.
            if (Feature == null || LanguagePack == null || FeatureDataChangedCommand == null || FeatureFieldChangedCommand == null || Owner == null)
            {
                return;
            }

            // Besides the feature model, this panel receives the device and its source, memory,
            // group, zone and user tuning collections, unlike the On/Off Delay panel.
            featureVolatileDefaultPanel = new FeatureVolatileDefaultPanel
            {
                FeatureVolatileDefault = (DataModels.CFeatureVolatileDefault)Feature,
                Device = Device,
                Sources = Sources,
                Memories = Memories,
                Groups = Groups,
                Zones = Zones,
                UserTuning = UserTuning,
                LanguagePack = LanguagePack,
                FeatureDataChangedCommand = FeatureDataChangedCommand,
                FeatureFieldChangedCommand = FeatureFieldChangedCommand,
                Style = (Style)Owner.FindResource("QualeniaFeatures.FeatureVolatileDefaultStyle"),
            };

            // Unlike the On/Off Delay handler, this one does not call OnApplyTemplate itself
            // before showing the dialog.
            featureVolatileDefaultPanel.DataChanged += FeatureDataChanged;

            dialogBase = new DialogBase()
            {
                Owner = Owner,
                Width = 480,
                Height = 580,
                Autosize = DialogBase.AutosizeType.None,
                MaxHeight = SystemParameters.FullPrimaryScreenHeight,
                MaxWidth = SystemParameters.FullPrimaryScreenWidth,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Title = CultureManager.GetString(LanguagePack, "fea.2.4.0"),
                DialogBaseButtonsText = CultureManager.GetButtonsString(LanguagePack),
                DialogBaseButtons = DialogBase.DialogBaseVisibleButtons.OkCancel,
                IsToolTip = false,
                DialogContent = featureVolatileDefaultPanel
            };

            // Evento que se produce cuando se acepta los cambios en el dialogo
            dialogBase.OkEvent += (ls, le) =>
            {
                featureVolatileDefaultPanel.ApplyChanges();
            };
            // Evento que se produce cuando se cancela los cambios en el dialogo
            dialogBase.CancelEvent += (ls, le) =>
            {
                featureVolatileDefaultPanel.NotApplyChanges();
            };

            // This call blocks; the OK and Cancel handlers above run inside it, before the event
            // is detached.
            dialogBase.ShowDialog();

            featureVolatileDefaultPanel.DataChanged -= FeatureDataChanged;
        }

        /// <summary>
        /// Establece los datos en la pantalla del feature AdsMaestroAr
        /// </summary>
        public void AdsMaestroArClicked()
        {
            // This stays null unless the device read and the size check below both succeed, which
            // makes the guard after the parse return.
            DataModels.CFeatureAdsMaestroAr featureAdsMaestroAr = null;

            // GetFeatureData must return 0 and at least 54 bytes: 6 single-byte settings, 16
            // filter performance values and 32 filter amplification values.
            if (LinkProtocol != null && LinkProtocol.GetFeatureData((byte)DataModels.CFeature.FeatureType.ADS_MAESTRO_AR, out ushort length, out byte[] data) == 0 && data != null && data.Length >= 6 + 16 + 32)
            {
                int index = 0;

                // The six settings are read in order from bytes 0 to 5; index then points at byte
                // 6, where the 16 filter performance values start.
                byte minimumPerformance = data[index]; index++;
                byte minimumPerformanceLinearGain = data[index]; index++;
                byte crossoverHighPerformance = data[index]; index++;
                byte crossoverHighLinearGain = data[index]; index++;
                byte crossoverLowPerformance = data[index]; index++;
                byte crossoverLowLinearGain = data[index]; index++;
                sbyte[] filterPerformance = new sbyte[16];
                for (int i = 0; i < 16; i++)
                {
                    // The cast reinterprets each byte as signed, so 0xF6 becomes -10 and 0x7F
                    // stays 127.
                    filterPerformance[i] = (sbyte)data[index];  index++;
                }
                sbyte[] filterAmplification = new sbyte[32];
                for (int i = 0; i < 32; i++)
                {
                    filterAmplification[i] = (sbyte)data[index];  index++;
                }
                // The input channels are optional; if they are absent, a null array goes into the
                // model.
                DataModels.CFeatureAdsMaestroArInputChannel[] inputChannel = null;
                // Eight channels of 20 name bytes plus a 4-byte float need 192 more bytes after
                // index 54, so the data must be at least 246 bytes long.
                if (data.Length > index && data.Length >= index + 8 * (20 + sizeof(float)))
                {
                    inputChannel = new DataModels.CFeatureAdsMaestroArInputChannel[8];
                    for (int i = 0; i < 8; i++)
                    {
                        byte[] tbyteName = new byte[20];
                        for (int j = 0; j < 20; j++)
                        {
                            tbyteName[j] = data[index]; index++;
                        }
                        float fdbAmplification = DataModels.EndianBitConverter.ToSingle(data, index); index += sizeof(float);
                        // Encoding.ASCII turns the 20 name bytes into exactly 20 characters, so
                        // any zero padding stays in the string as '\0' characters.
                        inputChannel[i] = new DataModels.CFeatureAdsMaestroArInputChannel(Encoding.ASCII.GetString(tbyteName), fdbAmplification);
                    }
                }
                featureAdsMaestroAr = new DataModels.CFeatureAdsMaestroAr(minimumPerformance, minimumPerformanceLinearGain, crossoverHighPerformance, crossoverHighLinearGain, crossoverLowPerformance, crossoverLowLinearGain, filterPerformance, filterAmplification, inputChannel);
            }

            // This panel gets no change commands, only LinkProtocol, so the two commands are not
            // required here, unlike in the other handlers.
            if (featureAdsMaestroAr == null || LanguagePack == null || Owner == null)
            {
                return;
            }

            featureAdsMaestroArPanel = new FeatureAdsMaestroArPanel
            {
                FeatureAdsMaestroAr = featureAdsMaestroAr,
                LanguagePack = LanguagePack,
                LinkProtocol = LinkProtocol,
                Style = (Style)Owner.FindResource("QualeniaFeatures.FeatureAdsMaestroArStyle")
            };

            // OnApplyTemplate is called directly before the dialog shows, as in the On/Off Delay
            // handler.
            featureAdsMaestroArPanel.OnApplyTemplate();

            dialogBase = new DialogBase()
            {
                Owner = Owner,
                Width = 500,
                Height = 480,
                Autosize = DialogBase.AutosizeType.None,
                MaxHeight = SystemParameters.FullPrimaryScreenHeight,
                MaxWidth = SystemParameters.FullPrimaryScreenWidth,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Title = CultureManager.GetString(LanguagePack, "fea.2.2.0"),
                DialogBaseButtonsText = CultureManager.GetButtonsString(LanguagePack),
                DialogBaseButtons = DialogBase.DialogBaseVisibleButtons.Close,
                IsToolTip = false,
                DialogContent = featureAdsMaestroArPanel
            };
            dialogBase.ShowDialog();

            // The field holds the panel only while its dialog is open and is cleared as soon as
            // ShowDialog returns.
            featureAdsMaestroArPanel = null;
        }

        /// <summary>
        /// Establece los datos en la pantalla del feature Drcc
        /// </summary>
        public void DrccClicked()
        {
            DataModels.CFeatureDRCC[] FeatureDrccs = null;
            byte[] NetworkAddress = null;
            // The first 2 bytes are a device number and an entry count; without both, the arrays
            // stay null and the guard below returns.
            if (LinkProtocol != null && LinkProtocol.GetFeatureData((byte)DataModels.CFeature.FeatureType.DRCC, out ushort length, out byte[] data) == 0 && data != null && data.Length >= 2)
            {
                int index = 0;

                byte deviceNumber = data[index]; index++;
                byte mode = data[index]; index++;
                // The two arrays are sized by the entry count, so they always have equal length;
                // an entry left null with address 0 stands for an empty or unread slot.
                FeatureDrccs = new DataModels.CFeatureDRCC[mode];
                NetworkAddress = new byte[mode];
                for (int i = 0; i < mode; i++)
                {
                    // Each entry needs 31 fixed bytes (8 UID, 16 serial, 4 version, then
                    // brightness, sleep mode and slot count). If they are missing, parsing stops
                    // and the remaining entries stay null.
                    if (data.Length < index + 8 + 16 + 4 + 3)
                    {
                        break;
                    }
                    byte[] deviceUid = new byte[8];
                    for (int j = 0; j < 8; j++)
                    {
                        deviceUid[j] = data[index]; index++;
                    }
                    byte[] serialNumber = new byte[16];
                    for (int j = 0; j < 16; j++)
                    {
                        serialNumber[j] = data[index]; index++;
                    }
                    // The four bytes become major, minor, build and revision, so the bytes 1, 2,
                    // 0, 5 give version 1.2.0.5.
                    Version fwVersion = new Version(data[index + 0], data[index + 1], data[index + 2], data[index + 3]); index += 4;
                    byte brightness = data[index]; index++;
                    byte sleepMode = data[index]; index++;
                    byte slotMode = data[index]; index++;
                    // Each slot needs 5 bytes: a function id, then R, G, B and A. For example, 3
                    // slots need 15 bytes after the slot count.
                    if (data.Length < index + slotMode * 5)
                    {
                        break;
                    }
                    DataInterfaces.Slot[] slots = new DataInterfaces.Slot[slotMode];
                    for (int j = 0; j < slotMode; j++)
                    {
                        slots[j] = new DataInterfaces.Slot();
                        slots[j].SetFunctionId(data[index]); index++;
                        // The bytes are stored as R, G, B, A and mapped to FromArgb in that order.
                        // This is the same slot order that FeatureDrccPanel.FeatureDataChanged
                        // writes back.
                        slots[j].SetFunctionColor(Color.FromArgb(a: data[index + 3], r: data[index + 0], g: data[index + 1], b: data[index + 2])); index += 4;
                    }
                    // An all-zero UID marks an empty slot. Its bytes are still consumed, so the
                    // next entry is read from the correct offset, but it gets no model and keeps
                    // address 0.
                    if (!deviceUid.SequenceEqual(new byte[8] { 0, 0, 0, 0, 0, 0, 0, 0 }))
                    {
                        FeatureDrccs[i] = new DataModels.CFeatureDRCC(deviceNumber, deviceUid, serialNumber, fwVersion, brightness, sleepMode, slots);
                        // Addresses are 1-based positions, so the entry at index 0 gets address 1.
                        // FeatureDrccPanel skips entries whose address is 0.
                        NetworkAddress[i] = (byte)(i + 1);
                    }
                }
            }

            // A successful read with an entry count of 0 gives empty arrays that pass this check,
            // so the dialog opens with an empty panel.
            if (FeatureDrccs == null || LanguagePack == null || FeatureDataChangedCommand == null || FeatureFieldChangedCommand == null || Owner == null)
            {
                return;
            }

            featureDrccPanel = new FeatureDrccPanel
            {
                FeatureDrccs = FeatureDrccs,
                NetworkAddress = NetworkAddress,
                Device = Device,
                Sources = Sources,
                Memories = Memories,
                Groups = Groups,
                Zones = Zones,
                UserTuning = UserTuning,
                LanguagePack = LanguagePack,
                FeatureFieldChangedCommand = FeatureFieldChangedCommand,
                FeatureDataChangedCommand = FeatureDataChangedCommand,
                LinkProtocol = LinkProtocol,
                Style = (Style)Owner.FindResource("QualeniaFeatures.FeatureDrccPanelStyle"),
            };

            // This dialog has only a Close button; edits made in the panel are sent through the
            // commands the panel holds, not through an OK step.
            dialogBase = new DialogBase()
            {
                Owner = Owner,
                Width = 480,
                Height = 480,
                Autosize = DialogBase.AutosizeType.None,
                MaxHeight = SystemParameters.FullPrimaryScreenHeight,
                MaxWidth = SystemParameters.FullPrimaryScreenWidth,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Title = CultureManager.GetString(LanguagePack, "fea.2.3.0"),
                DialogBaseButtonsText = CultureManager.GetButtonsString(LanguagePack),
                DialogBaseButtons = DialogBase.DialogBaseVisibleButtons.Close,
                IsToolTip = false,
                DialogContent = featureDrccPanel
            };
            // Evento que se produce cuando no sale de la ventana de dialogo que no sea el botón para salir
            dialogBase.CloseEvent += (ls, le) =>
            {
                // This runs on close. Each entry that was parsed sends a 4-byte data command built
                // from its address.
                if (FeatureDrccs != null && NetworkAddress != null && FeatureDrccs.Length == NetworkAddress.Length)
                {
                    for (int i = 0; i < FeatureDrccs.Length; i++)
                    {
                        if (FeatureDrccs[i] != null && NetworkAddress[i] != 0)
                        {
                            // For address 2, the value is (2 << 24) | 0x1FFF = 0x02001FFF; the
                            // address sits in the top byte and 0x1FFF fills the lower bits.
                            byte[] t = BitConverter.GetBytes((uint)(((uint)NetworkAddress[i] << 24) | 0x00001FFFu));

                            // BitConverter follows the machine's byte order. On a little-endian
                            // machine the bytes come out as FF 1F 00 02, and the reversal sends 02
                            // 00 1F FF.
                            Array.Reverse(t);

                            if (FeatureDataChangedCommand != null)
                            {
                                CommandRequest.CommandArgsFeatureSetData commandArgsFeatureSetData = new CommandRequest.CommandArgsFeatureSetData
                                {
                                    FeatureKey = FeatureDrccs[i].Key,
                                    DataLength = (ushort)(t.Length),
                                    Data = t
                                };

                                // CanExecute is checked with null rather than with the argument
                                // object, and Execute runs only if that check passes.
                                if (FeatureDataChangedCommand.CanExecute(null))
                                {
                                    FeatureDataChangedCommand.Execute(commandArgsFeatureSetData);
                                }
                            }
                        }
                    }
                }
            };
            dialogBase.ShowDialog();

            // The panel field is released after the blocking ShowDialog returns, so it holds the
            // panel only while the dialog is open.
            featureDrccPanel = null;
        }

        /// <summary>
        /// Obtiene los datos de firware y número de serie
        /// </summary>
        public static void DRCCsGetFwVersion(Link.LinkProtocol linkProtocol, out string[] serialNumber, out Version[] fwVersion)
        {
            // Both outputs stay null unless the read succeeds with a nonzero length and at least
            // the 2 header bytes.
            serialNumber = null;
            fwVersion = null;
            if (linkProtocol != null && linkProtocol.GetFeatureData((byte)DataModels.CFeature.FeatureType.DRCC, out ushort length, out byte[] data) == 0 && length > 0 && data != null && data.Length >= 2)
            {
                int index = 0;

                byte deviceNumber = data[index]; index++;
                byte mode = data[index]; index++;
                // Both arrays are sized by the entry count, and each position gets a value below,
                // even when that entry is empty or cut short.
                serialNumber = new string[mode];
                fwVersion = new Version[mode];
                for (int i = 0; i < mode; i++)
                {
                    // When the 31 fixed bytes are missing, index does not move, so this entry and
                    // every later one get an empty serial number and a null version.
                    if (data.Length < index + 8 + 16 + 4 + 3)
                    {
                        serialNumber[i] = string.Empty;
                        fwVersion[i] = null;
                        continue;
                    }
                    byte[] deviceUid = new byte[8];
                    for (int j = 0; j < 8; j++)
                    {
                        deviceUid[j] = data[index]; index++;
                    }
                    byte[] sn = new byte[16];
                    for (int j = 0; j < 16; j++)
                    {
                        sn[j] = data[index]; index++;
                    }
                    Version fw = new Version(data[index + 0], data[index + 1], data[index + 2], data[index + 3]); index += 4;
                    byte brightness = data[index]; index++;
                    byte sleepMode = data[index]; index++;
                    byte slotMode = data[index]; index++;
                    // Slots are not decoded here. Each one is skipped by its 5-byte size so the
                    // next entry starts at the correct offset.
                    for (int j = 0; j < slotMode; j++)
                    {
                        index += 5;
                    }
                    if (!deviceUid.SequenceEqual(new byte[8] { 0, 0, 0, 0, 0, 0, 0, 0 }))
                    {
                        // BitConverter.ToString gives hex pairs joined by hyphens, so the bytes
                        // 0x0A and 0x1B become "0A-1B", and 16 bytes give a 47-character string.
                        serialNumber[i] = BitConverter.ToString(sn);
                        fwVersion[i] = fw;
                    }
                    else
                    {
                        // Entries with an all-zero UID get the same empty serial number and null
                        // version as entries whose data was cut short, so callers cannot tell the
                        // two cases apart.
                        serialNumber[i] = string.Empty;
                        fwVersion[i] = null;
                    }
                }
            }
        }

        /// <summary>
        /// Establece los datos en la pantalla del feature VOCALlite
        /// </summary>
        public void VocalLiteClicked()
        {
            DataModels.CFeatureVOCALlite featureVOCALlite = null;

            // The data must hold at least the 4 header bytes (state, level mode, level value and
            // group count); otherwise the model stays null and the guard returns.
            if (LinkProtocol != null && LinkProtocol.GetFeatureData((byte)DataModels.CFeature.FeatureType.VOCAL_LITE, out ushort length, out byte[] data) == 0 && data != null && data.Length >= 4)
            {
                int index = 0;

                byte state = data[index]; index++;
                byte levelMode = data[index]; index++;
                byte levelValue = data[index]; index++;
                byte numberOfGroups = data[index]; index++;
                byte[] zones = new byte[numberOfGroups];
                // The loop stops at the end of the data, so a group count larger than the
                // remaining bytes leaves the rest of the array at zero.
                for (int i = 0; i < numberOfGroups && index < data.Length; i++)
                {
                    zones[i] = data[index]; index++;
                }

                // The model is built only from the first three header bytes.
                featureVOCALlite = new DataModels.CFeatureVOCALlite(state, levelMode, levelValue);
            }

            if (featureVOCALlite == null || LanguagePack == null || FeatureDataChangedCommand == null || FeatureFieldChangedCommand == null || Owner == null)
            {
                return;
            }

            featureVocalLitePanel = new FeatureVocalLitePanel
            {
                FeatureVocalLite = featureVOCALlite,
                Device = Device,
                LanguagePack = LanguagePack,
                FeatureFieldChangedCommand = FeatureFieldChangedCommand,
                FeatureDataChangedCommand = FeatureDataChangedCommand,
                LinkProtocol = LinkProtocol,
                Style = (Style)Owner.FindResource("QualeniaFeatures.FeatureDrccPanelStyle"),
            };

            // As in the other editable dialogs, the panel's changes are re-raised through this
            // control only while the dialog is open.
            featureVocalLitePanel.DataChanged += FeatureDataChanged;

            dialogBase = new DialogBase()
            {
                Owner = Owner,
                Width = 480,
                Height = 480,
                Autosize = DialogBase.AutosizeType.None,
                MaxHeight = SystemParameters.FullPrimaryScreenHeight,
                MaxWidth = SystemParameters.FullPrimaryScreenWidth,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Title = CultureManager.GetString(LanguagePack, "fea.2.3.0"),
                DialogBaseButtonsText = CultureManager.GetButtonsString(LanguagePack),
                DialogBaseButtons = DialogBase.DialogBaseVisibleButtons.Close,
                IsToolTip = false,
                DialogContent = featureVocalLitePanel
            };
            // This dialog has only a Close button, so the panel applies its changes through the
            // commands it was given.
            dialogBase.ShowDialog();

            featureVocalLitePanel.DataChanged -= FeatureDataChanged;

            featureDrccPanel = null;
        }

        #region Evento

        /// <summary>
        /// Evento cuando se produce un cambio de datos
        /// </summary>
        /// <param name="sender">Objeto que produce el cambio</param>
        /// <param name="e">Datos del cambio producido</param>
        public void FeatureDataChanged(object sender, DataInterfaces.DataChangedEventArgs e)
        {
            // The event is re-raised with this control as sender in place of the panel. If nothing
            // is subscribed, the null-conditional call does nothing.
            DataChanged?.Invoke(this, e);
        }

        #endregion Evento
    }
    #endregion FeatureManager
}
