/*
 * Holds a function id byte and a display colour. It provides getters, setters and ICopyable copy
 * methods that move both fields between Slot instances of exactly the same runtime type.
 */
using System.Windows.Media;

namespace DataInterfaces
{
    public class Slot : ICopyable
    {
        private byte FunctionId { get; set; }
        private Color FunctionColor { get; set; }

        /// <summary>
        /// A new slot has id 0 and fully transparent black.
        /// </summary>
        public Slot()
        {
            FunctionId = 0;
            FunctionColor = Color.FromArgb(0, 0, 0, 0);
        }

        /// <summary>
        /// Returns this same instance, so changes made through the result affect this slot.
        /// </summary>
        public Slot GetSlot()
        {
            return this;
        }

        public byte GetFunctionId()
        {
            return FunctionId;
        }

        public Color GetFunctionColor()
        {
            return FunctionColor;
        }

        /// <summary>
        /// Packs the colour as 0xRRGGBB and drops alpha. Example: R = 255, G = 128, B = 0 gives
        /// 16744448 (0xFF8000).
        /// </summary>
        public int GetFunctionColorRGB()
        {
            return (FunctionColor.R << 16) + (FunctionColor.G << 8) + FunctionColor.B;
        }

        /// <summary>
        /// A null slot throws inside the try and yields false, leaving this slot unchanged.
        /// </summary>
        public bool SetSlot(Slot slot)
        {
            try
            {
                this.FunctionId = slot.FunctionId;
                this.FunctionColor = slot.FunctionColor;
                return true;
            }
            catch { return false; }
        }

        public bool SetFunctionId(byte functionId)
        {
            try
            {
                this.FunctionId = functionId;
                return true;
            }
            catch { return false; }
        }

        public bool SetFunctionColor(Color functionColor)
        {
            try
            {
                this.FunctionColor = functionColor;
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// The check needs a non-null source whose runtime type equals this one, so even a subclass
        /// of Slot is refused before the cast.
        /// </summary>
        public bool CopyFrom(ICopyable source)
        {
            if (!IsCopyCompatible(source, this))
            {
                return false;
            }

            FunctionId = ((Slot)source).FunctionId;
            FunctionColor = ((Slot)source).FunctionColor;

            return true;
        }

        /// <summary>
        /// The check is called on the destination, so a null destination throws here instead of
        /// returning false, and the destination's own implementation decides compatibility.
        /// </summary>
        public bool CopyTo(ICopyable destination)
        {
            if (!destination.IsCopyCompatible(this, destination))
            {
                return false;
            }

            ((Slot)destination).FunctionId = FunctionId;
            ((Slot)destination).FunctionColor = FunctionColor;

            return true;
        }

        /// <summary>
        /// Compares exact runtime types, not assignability.
        /// </summary>
        public bool IsCopyCompatible(ICopyable sourceToCheck, ICopyable destinationToCheck)
        {
            if (sourceToCheck == null || destinationToCheck == null)
            {
                return false;
            }

            if (sourceToCheck.GetType() != destinationToCheck.GetType())
            {
                return false;
            }

            return true;
        }
    }
}
