/*
 * Extends a device configuration with a key, a tag, an auto flag and a creation time, each raising
 * PropertyChanged through this class's own SetField when it changes. Every constructor stamps
 * Timestamp with the local time of construction. They differ only in whether the configuration
 * comes from an object or a path, and whether Key and Tag are generated or supplied.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace DataModels
{
    public class DeviceSnapshot : DeviceData.DeviceConfiguration, INotifyPropertyChanged
    {
        #region - Attributes & Properties -
        private string key;
        public string Key
        {
            get => key;
            private set => SetField(ref key, value);
        }

        private bool auto;
        public bool Auto
        {
            get => auto;
            private set => SetField(ref auto, value);
        }

        private string tag;
        public string Tag
        {
            get => tag;
            private set => SetField(ref tag, value);
        }

        private DateTime timestamp;
        public DateTime Timestamp
        {
            get => timestamp;
            private set => SetField(ref timestamp, value);
        }
        #endregion

        #region - Constructors & Destructor -
        public DeviceSnapshot(DeviceData.DeviceConfiguration deviceConfiguration, bool auto) : base(deviceConfiguration)
        {
            // Timestamp must be set before Tag, which is formatted from it, e.g. "14:05:09" for a
            // snapshot made at that local time.
            Timestamp = DateTime.Now;
            // A new GUID string gives each snapshot made this way a distinct Key.
            Key = Guid.NewGuid().ToString();
            Tag = Timestamp.ToString("HH:mm:ss");
            Auto = auto;
        }

        public DeviceSnapshot(string key, string tag, DeviceData.DeviceConfiguration deviceConfiguration, bool auto)
            : base(deviceConfiguration)
        {
            // Timestamp records when this object is built, not any time carried by the supplied
            // key or tag.
            Timestamp = DateTime.Now;
            Key = key;
            Tag = tag;
            Auto = auto;
        }

        public DeviceSnapshot(string key, string tag, string deviceConfigurationPath, bool auto)
            : base(deviceConfigurationPath)
        {
            Timestamp = DateTime.Now;
            Key = key;
            Tag = tag;
            Auto = auto;
        }

        #endregion

        #region - Events -
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected bool SetField<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected bool SetFieldNoEvent<T>(ref T field, T value)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            return true;
        }
        #endregion

    }
}
