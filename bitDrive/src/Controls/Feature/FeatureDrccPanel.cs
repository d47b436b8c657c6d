namespace Controls.Feature
{
    using Culture;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    #region FeatureDrccPanel

    /// <summary>
    /// Representa el panel de interacción con la Feature DRCC.
    /// </summary>
    internal class FeatureDrccPanel : Control, ILanguage
    {
        #region Variables

        /// <summary>
        /// Panel de contenido de datos
        /// </summary>
        StackPanel PART_ContentPanel;

        /// <summary>
        /// Objeto que controla la selección del idioma
        /// </summary>
        ILanguagePack languagePack;

        #endregion

        #region Propiedades

        /// <summary>
        /// Identifica la propiedad de dependencia FeatureDrccs para su funcionamiento en los elementos del estilo XAML.
        /// </summary>
        public static readonly DependencyProperty FeatureDrccsProperty =
            DependencyProperty.Register("FeatureDrccs",
            typeof(DataModels.CFeatureDRCC[]), typeof(FeatureDrccPanel), new FrameworkPropertyMetadata());

        /// <summary>
        /// Obtiene o establece el Feature DRCC
        /// </summary>
        public DataModels.CFeatureDRCC[] FeatureDrccs
        {
            get { return (DataModels.CFeatureDRCC[])GetValue(FeatureDrccsProperty); }
            set { SetValue(FeatureDrccsProperty, value); }
        }

        /// <summary>
        /// Identifica la propiedad de dependencia NetworkAddress para su funcionamiento en los elementos del estilo XAML.
        /// </summary>
        public static readonly DependencyProperty NetworkAddressProperty =
            DependencyProperty.Register("NetworkAddress",
            typeof(byte[]), typeof(FeatureDrccPanel), new FrameworkPropertyMetadata());

        /// <summary>
        /// Obtiene o establece la propiedad NetworkAddress.
        /// </summary>
        public byte[] NetworkAddress
        {
            get { return (byte[])GetValue(NetworkAddressProperty); }
            set { SetValue(NetworkAddressProperty, value); }
        }

        /// <summary>
        /// Identifica la propiedad de dependencia Device para su funcionamiento en los elementos del estilo XAML.
        /// </summary>
        public static readonly DependencyProperty DeviceProperty =
            DependencyProperty.Register("Device",
            typeof(DataModels.CDevice), typeof(FeatureDrccPanel), new FrameworkPropertyMetadata());

        /// <summary>
        /// Obtiene o establece el dispositivo
        /// </summary>
        public DataModels.CDevice Device
        {
            get { return (DataModels.CDevice)GetValue(DeviceProperty); }
            set { SetValue(DeviceProperty, value); }
        }

        /// <summary>
        /// Identifica la propiedad de dependencia Sources para su funcionamiento en los elementos del estilo XAML.
        /// </summary>
        public static readonly DependencyProperty SourcesProperty =
            DependencyProperty.Register("Sources",
            typeof(DataModels.CSource[]), typeof(FeatureDrccPanel), new FrameworkPropertyMetadata());

        /// <summary>
        /// Obtiene o establece el array de fuentes del sistema configurado en el dispositivo
        /// </summary>
        public DataModels.CSource[] Sources
        {
            get { return (DataModels.CSource[])GetValue(SourcesProperty); }
            set { SetValue(SourcesProperty, value); }
        }

        /// <summary>
        /// Identifica la propiedad de dependencia Memories para su funcionamiento en los elementos del estilo XAML.
        /// </summary>
        public static readonly DependencyProperty MemoriesProperty =
            DependencyProperty.Register("Memories",
            typeof(DataModels.CMemory[]), typeof(FeatureDrccPanel), new FrameworkPropertyMetadata());

        /// <summary>
        /// Obtiene o establece el array de memorias del sistema configurado en el dispositivo
        /// </summary>
        public DataModels.CMemory[] Memories
        {
            get { return (DataModels.CMemory[])GetValue(MemoriesProperty); }
            set { SetValue(MemoriesProperty, value); }
        }

        /// <summary>
        /// Identifica la propiedad de dependencia Groups para su funcionamiento en los elementos del estilo XAML.
        /// </summary>
        public static readonly DependencyProperty GroupsProperty =
            DependencyProperty.Register("Groups",
            typeof(DataModels.CGroup[]), typeof(FeatureDrccPanel), new FrameworkPropertyMetadata());

        /// <summary>
        /// Obtiene o establece el array de grupos del sistema configurado en el dispositivo
        /// </summary>
        public DataModels.CGroup[] Groups
        {
            get { return (DataModels.CGroup[])GetValue(GroupsProperty); }
            set { SetValue(GroupsProperty, value); }
        }

        /// <summary>
        /// Identifica la propiedad de dependencia Zones para su funcionamiento en los elementos del estilo XAML.
        /// </summary>
        public static readonly DependencyProperty ZonesProperty =
            DependencyProperty.Register("Zones",
            typeof(DataModels.CZone[]), typeof(FeatureDrccPanel), new FrameworkPropertyMetadata());

        /// <summary>
        /// Obtiene o establece el array de zonas del sistema configurado en el dispositivo
        /// </summary>
        public DataModels.CZone[] Zones
        {
            get { return (DataModels.CZone[])GetValue(ZonesProperty); }
            set { SetValue(ZonesProperty, value); }
        }

        /// <summary>
        /// Identifica la propiedad de dependencia UserTuning para su funcionamiento en los elementos del estilo XAML.
        /// </summary>
        public static readonly DependencyProperty UserTuningProperty =
            DependencyProperty.Register("UserTuning",
            typeof(DataModels.CUserTuning), typeof(FeatureDrccPanel), new FrameworkPropertyMetadata());

        /// <summary>
        /// Obtiene o establece el UserTuning
        /// </summary>
        public DataModels.CUserTuning UserTuning
        {
            get { return (DataModels.CUserTuning)GetValue(UserTuningProperty); }
            set { SetValue(UserTuningProperty, value); }
        }

        /// <summary>
        /// Obtiene o establece objeto que maneja los cambios de idioma
        /// </summary>
        public ILanguagePack LanguagePack
        {
            get { return languagePack; }
            set { languagePack = value; }
        }

        /// <summary>
        /// Obtiene o establece delegado que ejecuta el comando cada vez que se cambia un campo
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

        #endregion Propiedades

        #region Constructor

        /// <summary>
        /// Inicializa los posibles valores que tienen las propiedades de dependencias
        /// </summary>
        static FeatureDrccPanel()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FeatureDrccPanel), new FrameworkPropertyMetadata(typeof(FeatureDrccPanel)));
        }

        /// <summary>
        /// Inicia una nueva instancia de la clase <see cref="FeatureDrccPanel"/>
        /// </summary>
        public FeatureDrccPanel()
        {
            FeatureDrccs = null;
        }

        /// <summary>
        /// Se invoca siempre que la aplicación llama al método System.Windows.Controls.Control.ApplyTemplate()
        /// en el control. En términos más sencillos, este método se llama cuando se crea el control.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Looked up by name in the applied template. When the style has no part with this name
            // the field stays null and DrawControl draws nothing.
            PART_ContentPanel = Template.FindName("PART_ContentPanel", this) as StackPanel;

            // DrawControl is private and called only from here, and the dependency properties have
            // no change callbacks, so setting FeatureDrccs or the other properties later does not
            // redraw the clusters.
            DrawControl();
        }

        /// <summary>
        /// Dibuja el control completo
        /// </summary>
        private void DrawControl()
        {
            // Before the template is applied there is no container to draw into.
            if (PART_ContentPanel == null)
            {
                return;
            }

            // Limpiamos todos los controles
            PART_ContentPanel.Children.Clear();

            // Comprueba si están configurados los parámetros necesarios para inicializar el contenido
            if (FeatureDrccs == null || NetworkAddress == null || Sources == null)
            {
                // Children were cleared before this check, so missing data leaves an empty panel
                // rather than stale clusters.
                return;
            }

            // Both arrays are indexed together, so the shorter one bounds the loop. Memories,
            // Groups, Zones and UserTuning may be null and are handed on as they are.
            for (int i = 0; i < FeatureDrccs.Length && i < NetworkAddress.Length; i++) // Añadimos los paneles DRCC
            {
                // Each condition marks an empty position: no parsed entry, address 0, or an
                // all-zero device UID. The manager assigns 1-based addresses, so 0 means unset.
                // DeviceUid must not be null here, or SequenceEqual throws ArgumentNullException.
                if (FeatureDrccs[i] == null || NetworkAddress[i] == 0 || FeatureDrccs[i].DeviceUid.SequenceEqual(new byte[8] { 0, 0, 0, 0, 0, 0, 0, 0 }))
                {
                    continue;
                }

                // Tag keeps the array index so a cluster can be matched back to its FeatureDrccs
                // and NetworkAddress entries. TryFindResource returns null for a missing key, so
                // the cluster then keeps its default style instead of throwing.
                FeatureDrccCluster featureDrccCluster = new FeatureDrccCluster
                {
                    Tag = i,
                    Margin = new Thickness(left: 4, top: 4, right: 4, bottom: 4),
                    FeatureDrcc = FeatureDrccs[i],
                    NetworkAddress = NetworkAddress[i],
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
                    Style = (Style)TryFindResource("QualeniaFeatures.FeatureDrccClusterStyle"),
                };

                PART_ContentPanel.Children.Add(featureDrccCluster);
            }
        }
        #endregion

        /// <summary>
        /// Builds the record for one unit: UID (8 bytes), brightness, sleep mode, slot count, then
        /// 5 bytes per slot. For example, 3 slots give 8 + 3 + 15 = 26 bytes. A null array, an
        /// index past the end or a null entry sends nothing.
        /// </summary>
        private void FeatureDataChanged(int index)
        {
            if (FeatureDrccs == null)
            {
                return;
            }
            if (index >= FeatureDrccs.Length)
            {
                return;
            }
            if (FeatureDrccs[index] == null)
            {
                return;
            }

            List<byte> data = new List<byte>();
            data.AddRange(FeatureDrccs[index].DeviceUid);
            data.Add(FeatureDrccs[index].Brightness);
            data.Add(FeatureDrccs[index].SleepMode);
            // The slot count is written as a single byte, so more than 255 slots would wrap. Slots
            // must not be null.
            data.Add((byte)(FeatureDrccs[index].Slots.Length));
            for (int i = 0; i < FeatureDrccs[index].Slots.Length; i++)
            {
                data.Add(FeatureDrccs[index].Slots[i].GetFunctionId());
                // Colour bytes go out in R, G, B, A order, the same order the manager reads them
                // from the device.
                data.Add(FeatureDrccs[index].Slots[i].GetFunctionColor().R);
                data.Add(FeatureDrccs[index].Slots[i].GetFunctionColor().G);
                data.Add(FeatureDrccs[index].Slots[i].GetFunctionColor().B);
                data.Add(FeatureDrccs[index].Slots[i].GetFunctionColor().A);
            }

            if (FeatureDrccs != null && FeatureDataChangedCommand != null)
            {
                // DataLength is the byte count of Data, so 26 for the three-slot example.
                CommandRequest.CommandArgsFeatureSetData commandArgsFeatureSetData = new CommandRequest.CommandArgsFeatureSetData
                {
                    FeatureKey = FeatureDrccs[index].Key,
                    DataLength = (ushort)(data.Count),
                    Data = data.ToArray()
                };

                // CanExecute is asked with null rather than the argument, so a predicate that
                // inspects its parameter sees null.
                if (FeatureDataChangedCommand.CanExecute(null))
                {
                    FeatureDataChangedCommand.Execute(commandArgsFeatureSetData);
                }
            }
        }
    }
    #endregion FeatureDrccPanel
}
