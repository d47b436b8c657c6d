/*
 * Stands in for a hardware unit by answering the device's request frames from a configuration
 * loaded out of a saved .od file. GetAvailableDeviceList scans the Models folder and builds one
 * report per file that loads. OpenDevice then loads the chosen path into deviceConfiguration and
 * clones it into defaultDeviceConfiguration, so OpenDevice has to succeed before frames are sent.
 * Send and SendAndReceive pass each frame to OfflineDevice, which checks integrity, switches on
 * the opcode, and either writes a command into the live configuration or reads it for a request,
 * then wraps any status and payload bytes in a reply frame. The disable, unbridge and reset cases
 * copy values back from the default copy, and the isSynchronizating flag set by the sync opcodes
 * suppresses those restores and the mirroring of bridged pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using DataModels;
using UsbLink;
using bitComposer;
using System.IO;
using System.Windows.Forms;
using System.Windows;
using DataInterfaces;
using System.Windows.Input;
using System.Security.Principal;
using System.Drawing.Printing;
using System.Data;
using DeviceData;

namespace Link
{
	/// <summary>
	/// Answers the device protocol without hardware. Commands are applied to an in-memory
	/// DeviceConfiguration loaded from a saved file, and replies use the device's own frame format.
	/// defaultDeviceConfiguration is the reference for factory reset and for restoring items that
	/// are switched off.
	/// </summary>
	public class OfflineDeviceLink : DeviceLink
	{
		#region Constants
		/// <summary>
		/// Readonly with no initializer and not set in the constructor, so it stays 0.
		/// </summary>
		private readonly ushort PING_TIMEOUT;
		/// <summary>
		/// With a length of 0 and an empty array, the news block in the DEVICE_PING_REQ reply is a
		/// single zero byte. The length byte and the array have to agree, or a reader that trusts
		/// the length would read past or fall short of the news bytes.
		/// </summary>
		private readonly byte PING_NEWS_LENGTH = 0;
		private readonly byte[] PING_NEWS = new byte[0];
		/// <summary>
		/// Stored without the dot. GetAvailableDeviceList prefixes "*." to build the search
		/// pattern, which gives "*.od", so changing this constant changes which saved files are
		/// listed as devices.
		/// </summary>
		public static readonly string OFFLINE_EXT = "od";
		/// <summary>
		/// Expression-bodied, so the path is built again from App.APPDATA_PATH on every access
		/// rather than cached. It names the Models subfolder of that path.
		/// </summary>
		private static string OFFLINE_PATH => Path.Combine(App.APPDATA_PATH, "Models");
		#endregion

		#region Private properties
		/// <summary>
		/// Set only by a successful OpenDevice and cleared by CloseDevice. OfflineDevice never
		/// reads it, so frames are processed whether or not the link counts as open, and the
		/// outcome then depends on whether deviceConfiguration is null.
		/// </summary>
		private bool isOpen;
		/// <summary>
		/// True between DEVICE_SYNC_START and DEVICE_SYNC_END. While set, bridge mirroring and
		/// default restores are suppressed.
		/// </summary>
		private bool isSynchronizating;
		/// <summary>
		/// Empty before the first open and after CloseDevice. After a load succeeds it holds the
		/// full file path passed to OpenDevice, which is the same string GetAvailableDeviceList
		/// puts in deviceAddress.
		/// </summary>
		private string address = "";
		/// <summary>
		/// Live state that commands change and requests read. It is null before the first open and
		/// after CloseDevice. Cases such as DEVICE_VOLUME_CMD dereference it without a null test,
		/// so a command sent while it is null throws and Send returns -1, while cases that test it
		/// first answer 255.
		/// </summary>
		private DeviceConfiguration deviceConfiguration;
		/// <summary>
		/// Copy of the configuration as loaded at open. Resets read from it; commands write only to
		/// deviceConfiguration.
		/// </summary>
		private DeviceConfiguration defaultDeviceConfiguration;
		/// <summary>
		/// Read only by the generator and audio-device cases, in place of deviceConfiguration. Each
		/// of those cases tests it for null before anything else and answers 255 while it is null.
		/// </summary>
		private AudioDeviceConfiguration audioDeviceConfiguration;
		#endregion

		#region Public properties
		/// <summary>
		/// Raised with DeviceOpened after a load returns true and with DeviceClosed on every
		/// CloseDevice. Each raise checks for subscribers first, and a handler that throws is
		/// caught by the try around it, which changes the method's return value.
		/// </summary>
		public override event DeviceLinkEventHandler DeviceLinkEvent;
		public override bool IsOpen { get { return isOpen; } }
		public override string Address { get { return address; } }
		#endregion

		/// <summary>
		/// Leaves every field at its declared value. No configuration exists until OpenDevice
		/// succeeds, so frames sent before then meet a null deviceConfiguration.
		/// </summary>
		public OfflineDeviceLink()
		{
		}

		/// <summary>
		/// Each .od file in the Models folder that loads becomes one device, addressed by its full
		/// path, which OpenDevice accepts directly. Files that fail to load or throw are skipped
		/// silently, and an empty or new folder yields an empty array.
		/// </summary>
		public static DeviceReport[] GetAvailableDeviceList()
		{
			if (!Directory.Exists(OFFLINE_PATH))
			{
				// Created on first use so GetFiles does not throw on a missing folder.
				Directory.CreateDirectory(OFFLINE_PATH);
			}
			// Only the top level of the folder is searched. Files with other extensions are never
			// opened, and the report list follows the order in which GetFiles returns the paths.
			string[] paths = Directory.GetFiles(OFFLINE_PATH, "*." + OFFLINE_EXT);
			// Collects reports only for files that load, so its length can be smaller than the
			// number of matching files.
			List<DeviceReport> deviceList = new List<DeviceReport>();
			// Each path is tried on its own, so one unreadable or malformed file does not stop the
			// scan of the files after it.
			for (int i = 0; i < paths.Length; i++)
			{
				// The try wraps the load, the GetQuery call and all the frame building, so a
				// failure at any of these steps drops just this file, with no error reported.
				try
				{
					// A local with the same name as the field, so scanning the folder never
					// changes the configuration of a link that is already open.
					DeviceConfiguration deviceConfiguration;
					// A false return skips the file the same way an exception does; no report is
					// produced for it and the loop moves on.
					if (DeviceConfiguration.LoadFromFile(out deviceConfiguration, paths[i]))
					{
						// Built by hand with the same header, length and checksum layout that the
						// framing block at the end of OfflineDevice produces, so a report has the
						// same shape as a reply frame.
						List<byte> deviceReportData = new List<byte>();
						// The report is built like a reply frame: two opcode bytes written
						// reversed from the converter, two length bytes, the system query payload,
						// and a 16-bit additive checksum.
						deviceReportData.Add(DataModels.EndianBitConverter.GetBytes((ushort)0x8001)[1]);
						deviceReportData.Add(DataModels.EndianBitConverter.GetBytes((ushort)0x8001)[0]);
						// These two bytes hold the place of the length. The List indexer below can
						// only overwrite existing slots, not append.
						deviceReportData.Add(0);
						deviceReportData.Add(0);
						// GetQuery is the same call SYSTEM_QUERY_REQ makes, so for the same
						// configuration the report payload matches that reply's payload byte for
						// byte.
						deviceReportData.AddRange(DeviceLink.GetQuery(deviceConfiguration.Device));
						// Length covers the payload from DATA_POSITION on. It is taken before the
						// checksum is appended, so the checksum is not counted.
						ushort length = (ushort)(deviceReportData.Count - LinkProtocol.DATA_POSITION);
						// The List indexer only overwrites, so LENGTH_POSITION and LENGTH_POSITION
						// + 1 must fall inside the four bytes added above. A position past the end
						// throws ArgumentOutOfRangeException, and the catch then drops this file.
						deviceReportData[LinkProtocol.LENGTH_POSITION] = DataModels.EndianBitConverter.GetBytes(length)[1];
						deviceReportData[LinkProtocol.LENGTH_POSITION + 1] = DataModels.EndianBitConverter.GetBytes(length)[0];
						// Starts at zero and adds every byte placed so far: the opcode pair, the
						// length bytes just filled in, and the payload.
						ushort checksum = 0;
						// The same modulo-65536 byte sum as in reply frames, over every byte
						// before the checksum.
						for (int j = 0; j < deviceReportData.Count; j++)
						{
							// The ushort cast wraps the sum, so a running total that reaches 65536
							// continues from 0 and only the low 16 bits survive.
							checksum = (ushort)(checksum + deviceReportData[j]);
						}
						// Appended only after the loop, so the checksum bytes are never added into
						// their own sum.
						deviceReportData.Add(DataModels.EndianBitConverter.GetBytes(checksum)[1]);
						deviceReportData.Add(DataModels.EndianBitConverter.GetBytes(checksum)[0]);
						// deviceAddress holds the full file path, which is exactly what OpenDevice
						// later passes to LoadFromFile. The finished frame bytes are wrapped in a
						// ByteArray.
						deviceList.Add(new DeviceReport() { deviceAddress = paths[i], reportData = new ByteArray(deviceReportData.ToArray()) });
					}
				}
				catch
				{
				}
			}
			// A folder with no .od files, or with none that load, returns an empty array, never
			// null.
			return deviceList.ToArray();
		}

		/// <summary>
		/// Opens a saved configuration by file path and returns -2 if loading throws. A file that
		/// loads as false still returns 0, but IsOpen stays false and no event is raised.
		/// </summary>
		public override int OpenDevice(string address)
		{
			// The try also covers the clone and the DeviceOpened handlers. A handler that throws
			// makes the method return -2 even though isOpen and address have already been set.
			try
			{
				// The field itself is the out argument, so on any normal return, true or false,
				// the previous configuration has already been replaced by what LoadFromFile
				// assigned. Only a true return goes on to clone it and mark the link open.
				if (DeviceConfiguration.LoadFromFile(out deviceConfiguration, address))
				{
					// The clone is taken before any command can change the live configuration, so
					// resets return to the file as loaded.
					defaultDeviceConfiguration = (DeviceConfiguration)deviceConfiguration.Clone();
					// Both are set before the event is raised, so handlers already see IsOpen as
					// true and Address as the new path.
					isOpen = true;
					this.address = address;
					if (DeviceLinkEvent != null)
					{
						DeviceLinkEvent(this, DeviceLinkEventCode.DeviceOpened);
					}
				}
			}
			catch
			{
				// -2 marks a load, clone or handler that threw, which keeps it apart from the -1
				// that CloseDevice, Send and SendAndReceive return.
				return -2;
			}
			// Reached both after a successful open and after a load that returned false, so
			// callers need IsOpen to tell the two outcomes apart.
			return 0;
		}

        /// <summary>
        /// deviceUID is ignored, since a file path alone identifies the unit.
        /// </summary>
        public override int OpenDevice(string address, string deviceUID)
        {
			return OpenDevice(address);
        }

		/// <summary>
		/// Clears the live configuration and address. defaultDeviceConfiguration stays until the
		/// next open replaces it.
		/// </summary>
		public override int CloseDevice()
        {
            // The fields are cleared before the event is raised, so a handler that throws leaves
            // the link closed while the method returns -1.
            try
            {
				// From here until the next OpenDevice, commands that dereference the configuration
				// throw and requests that test it answer 255.
				deviceConfiguration = null;
				address = "";
				isOpen = false;
                if (DeviceLinkEvent != null)
				{
					DeviceLinkEvent(this, DeviceLinkEventCode.DeviceClosed);
				}
			}
			catch
			{
				return -1;
			}
			return 0;
		}

		/// <summary>
		/// The reply is computed and discarded. timeoutInMs is not used because processing is
		/// synchronous. Returns -1 if processing throws, for example on a payload shorter than its
		/// fields.
		/// </summary>
		public override int Send(byte[] outData, int timeoutInMs)
		{
			try
			{
				// Any reply OfflineDevice builds is dropped, including one carrying status 255 or
				// 2, so only an exception shows up in the return value.
				OfflineDevice(outData);
			}
			catch
			{
				// Covers every exception OfflineDevice lets out, for example a payload shorter
				// than its fields or a command sent while no configuration is loaded.
				return -1;
			}
			// 0 means only that processing did not throw. The command may still have been ignored
			// by a failed bounds or null test, since those paths return normally.
			return 0;
		}

		/// <summary>
		/// inData is null both on failure and when the command produces no reply, so a return of 0
		/// does not guarantee data.
		/// </summary>
		public override int SendAndReceive(byte[] outData, out byte[] inData, int timeoutInMs)
		{
			// Assigned first because an out parameter must be set before the catch can return -1;
			// a failure therefore always leaves inData null.
			inData = null;
			try
			{
				// Receives the whole reply frame, header and checksum included, or null when the
				// frame fails the integrity check or the case added no bytes.
				inData = OfflineDevice(outData);
			}
			catch
			{
				return -1;
			}
			return 0;
		}

		/// <summary>
		/// Parses one request frame, applies it to deviceConfiguration, and returns the reply
		/// frame. It returns null when the command has no reply or the frame fails the integrity
		/// check. A malformed payload throws, and Send and SendAndReceive turn that into -1.
		/// </summary>
		private byte[] OfflineDevice(byte[] inData)
		{
			// index walks the payload for variable-length commands, and each case advances it past
			// exactly the fields it reads. Many REQ and ACKCMD cases read fixed offsets from
			// DATA_POSITION instead and leave index alone.
			int index = LinkProtocol.DATA_POSITION;
			// Source, input, output, group, zone and memory numbers arrive 1-based on the wire.
			// Every lookup subtracts one before indexing the arrays.
			byte sourceIndex, inputIndex, outputIndex, size, indexCount, maximumIndex, generatorIndex;
			// Stays null unless the framing block after the switch runs, which happens only when a
			// case has added at least one byte to responseData.
			byte[] outData = null;
			// Holds the status byte and the payload only. The opcode, the length and the checksum
			// are wrapped around it after the switch.
			List<byte> responseData = new List<byte>();
			// A frame that fails the integrity check gets no reply at all: outData stays null and
			// the configuration is not touched.
			if (LinkProtocol.CheckDataIntegrity(inData) == 0)
			{
				// The opcode is read high byte first from the two bytes at OPCODE_POSITION.
				LinkProtocol.Opcode opcode = (LinkProtocol.Opcode)((inData[LinkProtocol.OPCODE_POSITION] << 8) + inData[LinkProtocol.OPCODE_POSITION + 1]);
				// Across the REQ and ACKCMD cases, the reply is 255 when the configuration or the
				// part a command needs is null. It is 2 when a number lies past the end of its
				// table, and 0 on success. Plain _CMD cases add nothing, so they produce no reply.
				switch (opcode)
				{
					// Accepted with no effect and no reply.
					case LinkProtocol.Opcode.DEVICE_MUTE_CMD:
						break;
					// The volume byte is read only when Device is set, so a configuration without
					// a Device ignores the frame. deviceConfiguration itself is not tested, so
					// this command throws when no file is open.
					case LinkProtocol.Opcode.DEVICE_VOLUME_CMD:
						if (deviceConfiguration.Device != null)
						{
							// Stored as sent, with no check against the device's minimum and
							// maximum volume.
							deviceConfiguration.Device.Volume = inData[index++];
						}
						break;
					case LinkProtocol.Opcode.INPUTCHANNEL_TAG_CMD:
						// All three header bytes are read before the bounds test, so index moves
						// past them even when the channel is rejected.
						sourceIndex = inData[index++];
						inputIndex = inData[index++];
						size = inData[index++];
						// The tests run left to right and stop at the first false one, so each
						// array is indexed only after its bound is checked. A number of 0 passes
						// the upper-bound tests and indexes -1, which throws and makes Send return
						// -1.
						if (deviceConfiguration.Device != null && deviceConfiguration.Sources != null && sourceIndex <= deviceConfiguration.Sources.Length && deviceConfiguration.Sources[sourceIndex - 1].InputChannels != null && inputIndex <= deviceConfiguration.Sources[sourceIndex - 1].InputChannels.Length)
						{
							// size counts UTF-16 characters, so 2 × size bytes are decoded and
							// trailing NUL padding is trimmed. For example, size 8 carrying "Main"
							// is 16 bytes and becomes "Main".
							deviceConfiguration.Sources[sourceIndex - 1].InputChannels[inputIndex - 1].Tag = Encoding.Unicode.GetString(inData, index, size * 2).TrimEnd(new char[1]);
							// Advanced only when the tag was stored. No field follows the text in
							// this payload, so a rejected frame leaves nothing later to misread.
							index += size * 2;
						}
						break;
					case LinkProtocol.Opcode.INPUTCHANNEL_SENSITIVITY_CMD:
						sourceIndex = inData[index++];
						inputIndex = inData[index++];
						if (deviceConfiguration.Device != null && deviceConfiguration.Sources != null && sourceIndex <= deviceConfiguration.Sources.Length && deviceConfiguration.Sources[sourceIndex - 1].InputChannels != null && inputIndex <= deviceConfiguration.Sources[sourceIndex - 1].InputChannels.Length)
						{
							// The sensitivity byte is the last field, so it is read at index
							// without moving it. Its value is stored as sent.
							deviceConfiguration.Sources[sourceIndex - 1].InputChannels[inputIndex - 1].Sensitivity = inData[index];
						}
						break;
					case LinkProtocol.Opcode.INPUTCHANNEL_INFO_CMD:
						sourceIndex = inData[index++];
						inputIndex = inData[index++];
						if (deviceConfiguration.Device != null && deviceConfiguration.Sources != null && sourceIndex <= deviceConfiguration.Sources.Length && deviceConfiguration.Sources[sourceIndex - 1].InputChannels != null && inputIndex <= deviceConfiguration.Sources[sourceIndex - 1].InputChannels.Length)
						{
							// Info is a length byte followed by that many raw bytes. The old list
							// is replaced, not appended to.
							int length = inData[index++];
							// The capacity equals the announced length, and the loop then adds
							// exactly that many bytes. A payload shorter than the length throws
							// partway, after the old list has already been replaced by the new,
							// partly filled one.
							deviceConfiguration.Sources[sourceIndex - 1].InputChannels[inputIndex - 1].Info = new List<byte>(length);
							for (int i = 0; i < length; i++)
							{
								deviceConfiguration.Sources[sourceIndex - 1].InputChannels[inputIndex - 1].Info.Add(inData[index++]);
							}
						}
						break;
					case LinkProtocol.Opcode.OUTPUTCHANNEL_TAG_CMD:
						// Output tags carry no source byte, so the output number is the first
						// payload byte and the character count the second.
						outputIndex = inData[index++];
						size = inData[index++];
						if (deviceConfiguration.Device != null && deviceConfiguration.OutputChannels != null && outputIndex <= deviceConfiguration.OutputChannels.Length)
						{
							// Tags for output channels use the same layout: character count, then
							// UTF-16 bytes with trailing NULs trimmed.
							deviceConfiguration.OutputChannels[outputIndex - 1].Tag = Encoding.Unicode.GetString(inData, index, size * 2).TrimEnd(new char[1]);
							index += size * 2;
						}
						break;
					case LinkProtocol.Opcode.OUTPUTCHANNEL_MUTE_CMD:
						outputIndex = inData[index++];
						if (deviceConfiguration.Device != null && deviceConfiguration.OutputChannels != null && outputIndex <= deviceConfiguration.OutputChannels.Length)
						{
							// The mute byte is the last field and is read at index without moving
							// it; the same byte is reused for the partner below.
							deviceConfiguration.OutputChannels[outputIndex - 1].Mute = inData[index];
							// An output with a partner (BridgeConfiguration holds the partner's
							// 1-based number) and Bridge equal to 1 is the master of a pair, and
							// the value is written to the partner as well. Mirroring is skipped
							// between DEVICE_SYNC_START and DEVICE_SYNC_END, so during a sync each
							// channel keeps exactly the value sent for it.
							if (!isSynchronizating && deviceConfiguration.OutputChannels[outputIndex - 1].BridgeConfiguration != 0 && deviceConfiguration.OutputChannels[outputIndex - 1].Bridge == 1)
							{
								// BridgeConfiguration is used directly as a 1-based output number
								// here, not looked up by Key. For example, output 3 with
								// BridgeConfiguration 4 also mutes the channel in slot 3 of the
								// array, which is output 4.
								deviceConfiguration.OutputChannels[deviceConfiguration.OutputChannels[outputIndex - 1].BridgeConfiguration - 1].Mute = inData[index];
							}
						}
						break;
					case LinkProtocol.Opcode.OUTPUTCHANNEL_SOLO_CMD:
						outputIndex = inData[index++];
						if (deviceConfiguration.Device != null && deviceConfiguration.OutputChannels != null && outputIndex <= deviceConfiguration.OutputChannels.Length)
						{
							// Solo follows the same rules as mute: stored on this output, then
							// written to the partner when this output is a bridged master outside
							// a sync.
							deviceConfiguration.OutputChannels[outputIndex - 1].Solo = inData[index];
							if (!isSynchronizating && deviceConfiguration.OutputChannels[outputIndex - 1].BridgeConfiguration != 0 && deviceConfiguration.OutputChannels[outputIndex - 1].Bridge == 1)
							{
								deviceConfiguration.OutputChannels[deviceConfiguration.OutputChannels[outputIndex - 1].BridgeConfiguration - 1].Solo = inData[index];
							}
						}
						break;
					case LinkProtocol.Opcode.OUTPUTCHANNEL_INFO_CMD:
						outputIndex = inData[index++];
						if (deviceConfiguration.Device != null && deviceConfiguration.OutputChannels != null && outputIndex <= deviceConfiguration.OutputChannels.Length)
						{
							int length = inData[index++];
							// Unlike mute and solo, info is not copied to a bridged partner by
							// this command, so the two halves of a pair can hold different info
							// bytes.
							deviceConfiguration.OutputChannels[outputIndex - 1].Info = new List<byte>(length);
							for (int i = 0; i < length; i++)
							{
								deviceConfiguration.OutputChannels[outputIndex - 1].Info.Add(inData[index++]);
							}
						}
						break;
					case LinkProtocol.Opcode.MIXER_SEND_CMD:
						sourceIndex = inData[index++];
						// Holds the number of triples in this case, not an index. It bounds the
						// loop below together with the source's input count.
						maximumIndex = inData[index++];
						// The payload is a count followed by that many triples: input number,
						// output number, signed send value.
						if (deviceConfiguration.Device != null && deviceConfiguration.Sources != null && sourceIndex <= deviceConfiguration.Sources.Length && deviceConfiguration.Sources[sourceIndex - 1].InputChannels != null)
						{
							// For example, a source with 4 inputs and a count of 6 writes the
							// first 4 triples and steps over the last 2, moving index by 18 bytes
							// in all.
							for (int j = 0; j < maximumIndex; j++)
							{
								// Triples past the source's input count are ignored but still
								// stepped over, which keeps the later triples aligned.
								if (j < deviceConfiguration.Sources[sourceIndex - 1].InputChannels.Length)
								{
									// Both numbers come from the triple, so one frame can set
									// sends on several outputs and inputs. The three fields are
									// read at fixed offsets from index without moving it.
									inputIndex = inData[index];
									outputIndex = inData[index + 1];
									// Send values are signed bytes: 0xF6 stores -10.
									deviceConfiguration.Mixers[sourceIndex - 1, outputIndex - 1].Sends[inputIndex - 1] = (sbyte)inData[index + 2];
									// The mirror test uses the output named in this triple, so
									// triples aimed at a bridged master are copied to its partner
									// and others are not.
									if (!isSynchronizating && deviceConfiguration.OutputChannels[outputIndex - 1].BridgeConfiguration != 0 && deviceConfiguration.OutputChannels[outputIndex - 1].Bridge == 1)
									{
										deviceConfiguration.Mixers[sourceIndex - 1, deviceConfiguration.OutputChannels[outputIndex - 1].BridgeConfiguration - 1].Sends[inputIndex - 1] = (sbyte)inData[index + 2];
									}
								}
								// The single step of 3 covers the input, output and value bytes
								// read above, and it also runs for the triples that were skipped.
								index += 3;
							}
						}
						break;
					case LinkProtocol.Opcode.SOURCE_TAG_CMD:
						// Only Sources is tested here. Unlike the channel commands, a
						// configuration without a Device still accepts a source tag.
						sourceIndex = inData[index++];
						size = inData[index++];
						if (deviceConfiguration.Sources != null && sourceIndex <= deviceConfiguration.Sources.Length)
						{
							deviceConfiguration.Sources[sourceIndex - 1].Tag = Encoding.Unicode.GetString(inData, index, size * 2).TrimEnd(new char[1]);
							index += size * 2;
						}
						break;
					case LinkProtocol.Opcode.GROUP_TAG_CMD:
						// maximumIndex holds a 1-based group number in this case, not a count.
						maximumIndex = inData[index++];
						size = inData[index++];
						if (deviceConfiguration.Groups != null && maximumIndex <= deviceConfiguration.Groups.Length)
						{
							deviceConfiguration.Groups[maximumIndex - 1].Tag = Encoding.Unicode.GetString(inData, index, size * 2).TrimEnd(new char[1]);
							index += size * 2;
						}
						break;
					case LinkProtocol.Opcode.GROUP_VOLUME_CMD:
						maximumIndex = inData[index++];
						if (deviceConfiguration.Groups != null && maximumIndex <= deviceConfiguration.Groups.Length)
						{
							// Read at index without moving it, as the last field. The value is
							// stored as sent, with no check against the group's minimum and
							// maximum volume.
							deviceConfiguration.Groups[maximumIndex - 1].Volume = inData[index];
						}
						break;
					case LinkProtocol.Opcode.ZONE_TAG_CMD:
						// outputIndex holds a 1-based zone number in this case, not an output
						// number.
						outputIndex = inData[index++];
						size = inData[index++];
						if (deviceConfiguration.Zones != null && outputIndex <= deviceConfiguration.Zones.Length)
						{
							deviceConfiguration.Zones[outputIndex - 1].Tag = Encoding.Unicode.GetString(inData, index, size * 2).TrimEnd(new char[1]);
							index += size * 2;
						}
						break;
					case LinkProtocol.Opcode.ZONE_VOLUME_CMD:
						outputIndex = inData[index++];
						if (deviceConfiguration.Zones != null && outputIndex <= deviceConfiguration.Zones.Length)
						{
							// Stored as sent, with no check against the zone's minimum and maximum
							// volume that ZONE_REQ reports.
							deviceConfiguration.Zones[outputIndex - 1].Volume = inData[index];
						}
						break;
					case LinkProtocol.Opcode.MEMORY_TAG_CMD:
						// inputIndex holds a 1-based memory number in this case; the size byte
						// follows it.
						inputIndex = inData[index++];
						size = inData[index++];
						if (deviceConfiguration.Memories != null && inputIndex <= deviceConfiguration.Memories.Length)
						{
							deviceConfiguration.Memories[inputIndex - 1].Tag = Encoding.Unicode.GetString(inData, index, size * 2).TrimEnd(new char[1]);
							index += size * 2;
						}
						break;
					case LinkProtocol.Opcode.MEMORY_LISTENING_POINT_CMD:
						inputIndex = inData[index++];
						// outputIndex holds a 1-based zone number here, which selects a slot in
						// the memory's MemoryZoneListeningPoint array.
						outputIndex = inData[index++];
						if (deviceConfiguration.Memories != null && inputIndex <= deviceConfiguration.Memories.Length && outputIndex <= deviceConfiguration.Zones.Length)
						{
							// Four bytes per zone, read with the same converter that MEMORY_REQ
							// uses to write them back.
							deviceConfiguration.Memories[inputIndex - 1].MemoryZoneListeningPoint[outputIndex - 1] = DataModels.EndianBitConverter.ToUInt32(inData, index);
							index += 4;
						}
						break;
					case LinkProtocol.Opcode.DELAY_TIMEFLIGHT_CMD:
						inputIndex = inData[index++];
						outputIndex = inData[index++];
						// The four-byte value is read before any bounds test, so a payload too
						// short for it throws even when the numbers would have been rejected.
						float timeOfFlight = DataModels.EndianBitConverter.ToSingle(inData, index);
						// Delay, crossover, equalizer and level tables are indexed [memory,
						// output], so the first number is bounded by the memory count.
						if (deviceConfiguration.Delays != null && deviceConfiguration.OutputChannels != null && inputIndex <= deviceConfiguration.Memories.Length && outputIndex <= deviceConfiguration.OutputChannels.Length)
						{
							// A time of flight of float.MaxValue, positive infinity or NaN fails
							// this test and is stored as 0.
							if (timeOfFlight < float.MaxValue)
							{
								deviceConfiguration.Delays[inputIndex - 1, outputIndex - 1].TimeOfFlight = timeOfFlight;
							}
							else
							{
								deviceConfiguration.Delays[inputIndex - 1, outputIndex - 1].TimeOfFlight = 0;
							}
							if (!isSynchronizating && deviceConfiguration.OutputChannels[outputIndex - 1].BridgeConfiguration != 0 && deviceConfiguration.OutputChannels[outputIndex - 1].Bridge == 1)
							{
								// The partner is given the value after the same MaxValue test, so
								// both halves of a pair end with an equal time of flight.
								byte BridgeIndex = deviceConfiguration.OutputChannels[outputIndex - 1].BridgeConfiguration;
								if (timeOfFlight < float.MaxValue)
								{
									deviceConfiguration.Delays[inputIndex - 1, BridgeIndex - 1].TimeOfFlight = timeOfFlight;
								}
								else
								{
									deviceConfiguration.Delays[inputIndex - 1, BridgeIndex - 1].TimeOfFlight = 0;
								}
							}
						}					
						break;
					case LinkProtocol.Opcode.DELAY_SAMPLES_CMD:
						inputIndex = inData[index++];
						outputIndex = inData[index++];
						// Read before the bounds test, as with the time of flight above, so a
						// short payload throws before any number is checked.
						float delayInSamples = DataModels.EndianBitConverter.ToSingle(inData, index);
						if (deviceConfiguration.Delays != null && deviceConfiguration.OutputChannels != null && inputIndex <= deviceConfiguration.Memories.Length && outputIndex <= deviceConfiguration.OutputChannels.Length)
						{
							// Sample delay plus correction may not exceed the output's
							// MaximumDelayInSamples, so the delay is cut back to fit. For example,
							// with a maximum of 1000 and a correction of 200, a request of 900
							// stores 800.
							if ((delayInSamples + deviceConfiguration.Delays[inputIndex - 1, outputIndex - 1].DelayCorrection) > deviceConfiguration.OutputChannels[outputIndex - 1].MaximumDelayInSamples)
							{
								// This subtraction has no lower bound: a correction of 1200
								// against a maximum of 1000 stores -200.
								deviceConfiguration.Delays[inputIndex - 1, outputIndex - 1].DelayInSamples = deviceConfiguration.OutputChannels[outputIndex - 1].MaximumDelayInSamples - deviceConfiguration.Delays[inputIndex - 1, outputIndex - 1].DelayCorrection;
							}
							else
							{
								deviceConfiguration.Delays[inputIndex - 1, outputIndex - 1].DelayInSamples = delayInSamples;
							}
							if (!isSynchronizating && deviceConfiguration.OutputChannels[outputIndex - 1].BridgeConfiguration != 0 && deviceConfiguration.OutputChannels[outputIndex - 1].Bridge == 1)
							{
								byte BridgeIndex = deviceConfiguration.OutputChannels[outputIndex - 1].BridgeConfiguration;
								// The partner is clamped against its own correction and its own
								// maximum, so the two halves can end up with different delays.
								if ((delayInSamples + deviceConfiguration.Delays[inputIndex - 1, BridgeIndex - 1].DelayCorrection) > deviceConfiguration.OutputChannels[BridgeIndex - 1].MaximumDelayInSamples)
								{
									deviceConfiguration.Delays[inputIndex - 1, BridgeIndex - 1].DelayInSamples = deviceConfiguration.OutputChannels[BridgeIndex - 1].MaximumDelayInSamples - deviceConfiguration.Delays[inputIndex - 1, BridgeIndex - 1].DelayCorrection;
								}
								else
								{
									deviceConfiguration.Delays[inputIndex - 1, BridgeIndex - 1].DelayInSamples = delayInSamples;
								}
							}
						}
						break;
					case LinkProtocol.Opcode.DELAY_CORRECTION_CMD:
						inputIndex = inData[index++];
						outputIndex = inData[index++];
						// Read before the bounds test. The stored correction below is either this
						// value or a smaller one that makes the sum fit.
						float delayCorrection = DataModels.EndianBitConverter.ToSingle(inData, index);
						if (deviceConfiguration.Delays != null && deviceConfiguration.OutputChannels != null && inputIndex <= deviceConfiguration.Memories.Length && outputIndex <= deviceConfiguration.OutputChannels.Length)
						{
							// Written unclamped first. The test below adds the incoming value to
							// DelayInSamples, and both branches then write the correction again,
							// so this first write is always replaced.
							deviceConfiguration.Delays[inputIndex - 1, outputIndex - 1].DelayCorrection = delayCorrection;
							// The same limit is applied from the other side: the correction is cut
							// back so that correction plus samples fits. For example, with a
							// maximum of 1000 and samples of 900, a correction of 150 stores 100.
							if ((delayCorrection + deviceConfiguration.Delays[inputIndex - 1, outputIndex - 1].DelayInSamples) > deviceConfiguration.OutputChannels[outputIndex - 1].MaximumDelayInSamples)
							{
								deviceConfiguration.Delays[inputIndex - 1, outputIndex - 1].DelayCorrection = deviceConfiguration.OutputChannels[outputIndex - 1].MaximumDelayInSamples - deviceConfiguration.Delays[inputIndex - 1, outputIndex - 1].DelayInSamples;
							}
							else
							{
								deviceConfiguration.Delays[inputIndex - 1, outputIndex - 1].DelayCorrection = delayCorrection;
							}
							if (!isSynchronizating && deviceConfiguration.OutputChannels[outputIndex - 1].BridgeConfiguration != 0 && deviceConfiguration.OutputChannels[outputIndex - 1].Bridge == 1)
							{
								// The partner is cut back against its own DelayInSamples and its
								// own maximum, so its stored correction can differ from this
								// output's.
								byte BridgeIndex = deviceConfiguration.OutputChannels[outputIndex - 1].BridgeConfiguration;
								if ((delayCorrection + deviceConfiguration.Delays[inputIndex - 1, BridgeIndex - 1].DelayInSamples) > deviceConfiguration.OutputChannels[BridgeIndex - 1].MaximumDelayInSamples)
								{
									deviceConfiguration.Delays[inputIndex - 1, BridgeIndex - 1].DelayCorrection = deviceConfiguration.OutputChannels[BridgeIndex - 1].MaximumDelayInSamples - deviceConfiguration.Delays[inputIndex - 1, BridgeIndex - 1].DelayInSamples;
								}
								else
								{
									deviceConfiguration.Delays[inputIndex - 1, BridgeIndex - 1].DelayCorrection = delayCorrection;
								}
							}
						}
						break;
					case LinkProtocol.Opcode.CROSSOVER_CMD:
						// The memory and output numbers are read before the bounds test, so a
						// rejected crossover stops with index just past them and the rest of the
						// payload unread.
						inputIndex = inData[index++];
						outputIndex = inData[index++];
						if (deviceConfiguration.Crossovers != null && deviceConfiguration.OutputChannels != null && inputIndex <= deviceConfiguration.Memories.Length && outputIndex <= deviceConfiguration.OutputChannels.Length)
						{
							// The payload is type, name, high-pass order, high-pass frequency (4
							// bytes), low-pass order, low-pass frequency (4 bytes) and an
							// invert-phase byte. Then come a high-pass section count with five
							// floats per section (B2, B1, B0, A2, A1, 20 bytes), followed by the
							// low-pass sections in the same form.
							deviceConfiguration.Crossovers[inputIndex - 1, outputIndex - 1].Type = inData[index++];
							deviceConfiguration.Crossovers[inputIndex - 1, outputIndex - 1].Name = inData[index++];
							deviceConfiguration.Crossovers[inputIndex - 1, outputIndex - 1].HighPassOrder = inData[index++];
							deviceConfiguration.Crossovers[inputIndex - 1, outputIndex - 1].HighPassFrequency = DataModels.EndianBitConverter.ToSingle(inData, index);
							index += 4;
							deviceConfiguration.Crossovers[inputIndex - 1, outputIndex - 1].LowPassOrder = inData[index++];
							deviceConfiguration.Crossovers[inputIndex - 1, outputIndex - 1].LowPassFrequency = DataModels.EndianBitConverter.ToSingle(inData, index);
							index += 4;
							deviceConfiguration.Crossovers[inputIndex - 1, outputIndex - 1].InvertPhase = inData[index++];
							// With 2 high-pass and 2 low-pass sections the payload after the two
							// numbers is 13 + 1 + 40 + 1 + 40 = 95 bytes: 13 for the fixed fields,
							// one count byte per list, and 20 per section.
							byte highPassSectionsLength = inData[index++];
							// The section count is capped at the crossover's own section array,
							// and A0 of every written section is set to 1.0.
							for (int i = 0; i < highPassSectionsLength && i < deviceConfiguration.Crossovers[inputIndex - 1, outputIndex - 1].HighPassSections.Length; i++)
							{
								deviceConfiguration.Crossovers[inputIndex - 1, outputIndex - 1].HighPassSections[i].B2 = DataModels.EndianBitConverter.ToSingle(inData, index);
								index += 4;
								deviceConfiguration.Crossovers[inputIndex - 1, outputIndex - 1].HighPassSections[i].B1 = DataModels.EndianBitConverter.ToSingle(inData, index);
								index += 4;
								deviceConfiguration.Crossovers[inputIndex - 1, outputIndex - 1].HighPassSections[i].B0 = DataModels.EndianBitConverter.ToSingle(inData, index);
								index += 4;
								deviceConfiguration.Crossovers[inputIndex - 1, outputIndex - 1].HighPassSections[i].A2 = DataModels.EndianBitConverter.ToSingle(inData, index);
								index += 4;
								deviceConfiguration.Crossovers[inputIndex - 1, outputIndex - 1].HighPassSections[i].A1 = DataModels.EndianBitConverter.ToSingle(inData, index);
								index += 4;
								deviceConfiguration.Crossovers[inputIndex - 1, outputIndex - 1].HighPassSections[i].A0 = 1.0f;
							}
							// Read right after the last high-pass section the loop above consumed.
							byte lowPassSectionsLength = inData[index++];
							for (int i = 0; i < lowPassSectionsLength && i < deviceConfiguration.Crossovers[inputIndex - 1, outputIndex - 1].LowPassSections.Length; i++)
							{
								deviceConfiguration.Crossovers[inputIndex - 1, outputIndex - 1].LowPassSections[i].B2 = DataModels.EndianBitConverter.ToSingle(inData, index);
								index += 4;
								deviceConfiguration.Crossovers[inputIndex - 1, outputIndex - 1].LowPassSections[i].B1 = DataModels.EndianBitConverter.ToSingle(inData, index);
								index += 4;
								deviceConfiguration.Crossovers[inputIndex - 1, outputIndex - 1].LowPassSections[i].B0 = DataModels.EndianBitConverter.ToSingle(inData, index);
								index += 4;
								deviceConfiguration.Crossovers[inputIndex - 1, outputIndex - 1].LowPassSections[i].A2 = DataModels.EndianBitConverter.ToSingle(inData, index);
								index += 4;
								deviceConfiguration.Crossovers[inputIndex - 1, outputIndex - 1].LowPassSections[i].A1 = DataModels.EndianBitConverter.ToSingle(inData, index);
								index += 4;
								deviceConfiguration.Crossovers[inputIndex - 1, outputIndex - 1].LowPassSections[i].A0 = 1.0f;
							}
							if (!isSynchronizating && deviceConfiguration.OutputChannels[outputIndex - 1].BridgeConfiguration != 0 && deviceConfiguration.OutputChannels[outputIndex - 1].Bridge == 1)
							{
								// The whole crossover is copied to the partner only after all its
								// fields are written.
								deviceConfiguration.Crossovers[inputIndex - 1, outputIndex - 1].CopyTo(deviceConfiguration.Crossovers[inputIndex - 1, deviceConfiguration.OutputChannels[outputIndex - 1].BridgeConfiguration - 1]);
							}
						}
						break;
					case LinkProtocol.Opcode.EQUALIZER_SECTION_CMD:
						{
							// Both numbers are read before the bounds test, so a rejected
							// equalizer stops with index just past them.
							inputIndex = inData[index++];
							outputIndex = inData[index++];
							if (deviceConfiguration.Equalizers != null && deviceConfiguration.OutputChannels != null && inputIndex <= deviceConfiguration.Memories.Length && outputIndex <= deviceConfiguration.OutputChannels.Length)
							{
								// The payload is a count, then one entry per section: a 1-based
								// section number, a type byte, and eight floats in the order gain,
								// frequency, Q, B2, B1, B0, A2, A1. Entries may name sections in
								// any order, and the count is capped at the section array length.
								byte sectionsLength = inData[index++];
								for (int i = 0; i < sectionsLength && i < deviceConfiguration.Equalizers[inputIndex - 1, outputIndex - 1].Sections.Length; i++)
								{
									// The 1-based section number from the entry picks the slot;
									// the loop counter only limits how many entries are read.
									indexCount = inData[index++];
									if (deviceConfiguration.Equalizers[inputIndex - 1, outputIndex - 1].Sections != null && indexCount <= deviceConfiguration.Equalizers[inputIndex - 1, outputIndex - 1].Sections.Length)
									{
										deviceConfiguration.Equalizers[inputIndex - 1, outputIndex - 1].Sections[indexCount - 1].Type = inData[index++];
										deviceConfiguration.Equalizers[inputIndex - 1, outputIndex - 1].Sections[indexCount - 1].Gain = DataModels.EndianBitConverter.ToSingle(inData, index);
										index += 4;
										deviceConfiguration.Equalizers[inputIndex - 1, outputIndex - 1].Sections[indexCount - 1].Frequency = DataModels.EndianBitConverter.ToSingle(inData, index);
										index += 4;
										deviceConfiguration.Equalizers[inputIndex - 1, outputIndex - 1].Sections[indexCount - 1].Q = DataModels.EndianBitConverter.ToSingle(inData, index);
										index += 4;
										deviceConfiguration.Equalizers[inputIndex - 1, outputIndex - 1].Sections[indexCount - 1].B2 = DataModels.EndianBitConverter.ToSingle(inData, index);
										index += 4;
										deviceConfiguration.Equalizers[inputIndex - 1, outputIndex - 1].Sections[indexCount - 1].B1 = DataModels.EndianBitConverter.ToSingle(inData, index);
										index += 4;
										deviceConfiguration.Equalizers[inputIndex - 1, outputIndex - 1].Sections[indexCount - 1].B0 = DataModels.EndianBitConverter.ToSingle(inData, index);
										index += 4;
										deviceConfiguration.Equalizers[inputIndex - 1, outputIndex - 1].Sections[indexCount - 1].A2 = DataModels.EndianBitConverter.ToSingle(inData, index);
										index += 4;
										deviceConfiguration.Equalizers[inputIndex - 1, outputIndex - 1].Sections[indexCount - 1].A1 = DataModels.EndianBitConverter.ToSingle(inData, index);
										index += 4;
										// A0 is not sent and is always set to 1.0; only five
										// coefficients travel on the wire.
										deviceConfiguration.Equalizers[inputIndex - 1, outputIndex - 1].Sections[indexCount - 1].A0 = 1.0f;
										// The mirror test runs per entry, so each section is
										// copied to the partner as soon as all its fields are
										// written.
										if (!isSynchronizating && deviceConfiguration.OutputChannels[outputIndex - 1].BridgeConfiguration != 0 && deviceConfiguration.OutputChannels[outputIndex - 1].Bridge == 1)
										{
											// Only the section just written is mirrored; the
											// partner's other sections keep their values.
											deviceConfiguration.Equalizers[inputIndex - 1, outputIndex - 1].Sections[indexCount - 1].CopyTo(deviceConfiguration.Equalizers[inputIndex - 1, deviceConfiguration.OutputChannels[outputIndex - 1].BridgeConfiguration - 1].Sections[indexCount - 1]);
										}
									}
								}
							}
						}
						break;
					case LinkProtocol.Opcode.EQUALIZER_TYPE_CMD:
						inputIndex = inData[index++];
						outputIndex = inData[index++];
						if (deviceConfiguration.Equalizers != null && deviceConfiguration.OutputChannels != null && inputIndex <= deviceConfiguration.Memories.Length && outputIndex <= deviceConfiguration.OutputChannels.Length)
						{
							// The type byte is the last field and is read at index without moving
							// it.
							deviceConfiguration.Equalizers[inputIndex - 1, outputIndex - 1].Type = inData[index];
							if (!isSynchronizating && deviceConfiguration.OutputChannels[outputIndex - 1].BridgeConfiguration != 0 && deviceConfiguration.OutputChannels[outputIndex - 1].Bridge == 1)
							{
								// The partner copies the stored type rather than rereading the
								// frame, so both hold the same value.
								deviceConfiguration.Equalizers[inputIndex - 1, deviceConfiguration.OutputChannels[outputIndex - 1].BridgeConfiguration - 1].Type = deviceConfiguration.Equalizers[inputIndex - 1, outputIndex - 1].Type;
							}
						}
						break;
					case LinkProtocol.Opcode.EQUALIZER_BYPASS_RESTORE_ACKCMD:
						// Both numbers are read before any check. deviceConfiguration itself is
						// not tested, so this opcode throws when no file is open.
						inputIndex = inData[index++];
						outputIndex = inData[index++];
						// This opcode answers 255 for a configuration without equalizers or
						// outputs, while the plain equalizer commands stay silent in that case.
						if (deviceConfiguration.Equalizers == null || deviceConfiguration.OutputChannels == null)
						{
							responseData.Add(255);
						}
						else if (inputIndex > deviceConfiguration.Memories.Length || outputIndex > deviceConfiguration.OutputChannels.Length)
						{
							// An out-of-range memory or output number answers 255 here, where the
							// request cases answer 2 for the same condition.
							responseData.Add(255);
						}
						else
						{
							// A value of 0 or 1 sets bypass, and 0xFF resets every section to its
							// defaults. Any other value changes nothing but is still acknowledged
							// with 0.
							if (inData[index] == 1 || inData[index] == 0)
							{
								// 0 and 1 are stored as the bypass byte itself, and the partner of
								// a bridged master receives the same stored value.
								deviceConfiguration.Equalizers[inputIndex - 1, outputIndex - 1].Bypass = inData[index];
								if (!isSynchronizating && deviceConfiguration.OutputChannels[outputIndex - 1].BridgeConfiguration != 0 && deviceConfiguration.OutputChannels[outputIndex - 1].Bridge == 1)
								{
									deviceConfiguration.Equalizers[inputIndex - 1, deviceConfiguration.OutputChannels[outputIndex - 1].BridgeConfiguration - 1].Bypass = deviceConfiguration.Equalizers[inputIndex - 1, outputIndex - 1].Bypass;
								}
							}
							else if (inData[index] == 0xFF)
							{
								// Every section of this equalizer is reset, whatever values it
								// holds now.
								for (int i = 0; i < deviceConfiguration.Equalizers[inputIndex - 1, outputIndex - 1].Sections.Length; i++)
								{
									// For equalizer type 1, each section returns to the first
									// entry of its allowed type list; for type 2, each section is
									// set to type 1. Other types keep their section types.
									if (deviceConfiguration.Equalizers[inputIndex - 1, outputIndex - 1].Type == 1)
									{
										// TypeMaskCollection needs at least one entry, or this
										// index throws and Send returns -1.
										deviceConfiguration.Equalizers[inputIndex - 1, outputIndex - 1].Sections[i].Type = deviceConfiguration.Equalizers[inputIndex - 1, outputIndex - 1].Sections[i].TypeMaskCollection[0];
									}
									else if(deviceConfiguration.Equalizers[inputIndex - 1, outputIndex - 1].Type == 2)
									{
										deviceConfiguration.Equalizers[inputIndex - 1, outputIndex - 1].Sections[i].Type = 1;
									}
									// Defaults are applied first, then coefficients are
									// synthesized, then the section response is evaluated, in this
									// order and before the total response at the end.
									deviceConfiguration.Equalizers[inputIndex - 1, outputIndex - 1].Sections[i].SetDefault();
									deviceConfiguration.Equalizers[inputIndex - 1, outputIndex - 1].Sections[i].Synthesis();
									deviceConfiguration.Equalizers[inputIndex - 1, outputIndex - 1].Sections[i].EvaluateFrequencyResponse();
									// Each reset section is copied to the partner right after it
									// is synthesized and evaluated, so the partner receives the
									// finished section.
									if (!isSynchronizating && deviceConfiguration.OutputChannels[outputIndex - 1].BridgeConfiguration != 0 && deviceConfiguration.OutputChannels[outputIndex - 1].Bridge == 1)
									{
										deviceConfiguration.Equalizers[inputIndex - 1, outputIndex - 1].Sections[i].CopyTo(deviceConfiguration.Equalizers[inputIndex - 1, deviceConfiguration.OutputChannels[outputIndex - 1].BridgeConfiguration - 1].Sections[i]);
									}
								}
								// Only this output's total response is evaluated here; a mirrored
								// partner gets its sections copied but no total evaluation in this
								// case.
								deviceConfiguration.Equalizers[inputIndex - 1, outputIndex - 1].EvaluateTotalFrequencyResponse();
							}
							responseData.Add(0);
						}
						break;
					case LinkProtocol.Opcode.LEVEL_CMD:
						inputIndex = inData[index++];
						outputIndex = inData[index++];
						if (deviceConfiguration.Device != null && deviceConfiguration.Levels != null && inputIndex <= deviceConfiguration.Memories.Length && outputIndex <= deviceConfiguration.OutputChannels.Length)
						{
							// Stored as sent, read at index without moving it; nothing checks the
							// level value against a range.
							deviceConfiguration.Levels[inputIndex - 1, outputIndex - 1].Level = inData[index];
							if (!isSynchronizating && deviceConfiguration.OutputChannels[outputIndex - 1].BridgeConfiguration != 0 && deviceConfiguration.OutputChannels[outputIndex - 1].Bridge == 1)
							{
								// The partner receives the same raw byte from the frame that was
								// stored just above.
								deviceConfiguration.Levels[inputIndex - 1, deviceConfiguration.OutputChannels[outputIndex - 1].BridgeConfiguration - 1].Level = inData[index];
							}
						}
						break;
					case LinkProtocol.Opcode.USER_TUNING_TAG_CMD:
						// This payload has no number before the size, since the configuration
						// holds a single user tuning.
						size = inData[index++];
						if (deviceConfiguration.UserTuning != null)
						{
							// The user tuning tag uses the same character count and UTF-16 layout
							// as the other tags.
							deviceConfiguration.UserTuning.Tag = Encoding.Unicode.GetString(inData, index, size * 2).TrimEnd(new char[1]);
							index += size * 2;
						}
						break;
					case LinkProtocol.Opcode.USER_TUNING_SECTION_CMD:
						// The count comes straight after the opcode, with no memory or output
						// number before it, unlike the output equalizer command.
						if (deviceConfiguration.UserTuning != null)
						{
							// User tuning sections use the same entry layout and field order as
							// output equalizer sections, with A0 fixed at 1.0.
							byte sectionsLength = inData[index++];
							// No bridge partner or memory applies here, so nothing is mirrored and
							// no frequency response is evaluated after the writes.
							for (int i = 0; i < sectionsLength && i < deviceConfiguration.UserTuning.Sections.Length; i++)
							{
								indexCount = inData[index++];
								if (deviceConfiguration.UserTuning.Sections != null && indexCount <= deviceConfiguration.UserTuning.Sections.Length)
								{
									deviceConfiguration.UserTuning.Sections[indexCount - 1].Type = inData[index++];
									deviceConfiguration.UserTuning.Sections[indexCount - 1].Gain = DataModels.EndianBitConverter.ToSingle(inData, index);
									index += 4;
									deviceConfiguration.UserTuning.Sections[indexCount - 1].Frequency = DataModels.EndianBitConverter.ToSingle(inData, index);
									index += 4;
									deviceConfiguration.UserTuning.Sections[indexCount - 1].Q = DataModels.EndianBitConverter.ToSingle(inData, index);
									index += 4;
									deviceConfiguration.UserTuning.Sections[indexCount - 1].B2 = DataModels.EndianBitConverter.ToSingle(inData, index);
									index += 4;
									deviceConfiguration.UserTuning.Sections[indexCount - 1].B1 = DataModels.EndianBitConverter.ToSingle(inData, index);
									index += 4;
									deviceConfiguration.UserTuning.Sections[indexCount - 1].B0 = DataModels.EndianBitConverter.ToSingle(inData, index);
									index += 4;
									deviceConfiguration.UserTuning.Sections[indexCount - 1].A2 = DataModels.EndianBitConverter.ToSingle(inData, index);
									index += 4;
									deviceConfiguration.UserTuning.Sections[indexCount - 1].A1 = DataModels.EndianBitConverter.ToSingle(inData, index);
									index += 4;
									deviceConfiguration.UserTuning.Sections[indexCount - 1].A0 = 1.0f;
								}
							}
						}
						break;
					case LinkProtocol.Opcode.USER_TUNING_TYPE_CMD:
						if (deviceConfiguration.UserTuning != null)
						{
							// The type is the first payload byte, read at index without moving it;
							// it is not checked against the TypeMaskCollection that
							// USER_TUNING_REQ reports.
							deviceConfiguration.UserTuning.Type = inData[index];
						}
						break;
					case LinkProtocol.Opcode.USER_TUNING_BYPASS_RESTORE_ACKCMD:
						// Only UserTuning is tested; deviceConfiguration itself is not, so this
						// opcode throws when no file is open.
						if (deviceConfiguration.UserTuning == null)
						{
							responseData.Add(255);
						}
						else
						{
							// The same bypass values apply here: 0 or 1 sets bypass, 0xFF resets
							// all sections, and anything else is acknowledged without change.
							if (inData[index] == 1 || inData[index] == 0)
							{
								deviceConfiguration.UserTuning.Bypass = inData[index];
							}
							else if (inData[index] == 0xFF)
							{
								// The loop variable refers to the stored section objects, so each
								// change made in the loop lands in UserTuning.Sections.
								foreach (BiquadSection section in deviceConfiguration.UserTuning.Sections)
								{
									if (deviceConfiguration.UserTuning.Type == 1)
									{
										section.Type = section.TypeMaskCollection[0];
									}
									else if (deviceConfiguration.UserTuning.Type == 2)
									{
										section.Type = 1;
									}
									section.SetDefault();
									section.Synthesis();
									section.EvaluateFrequencyResponse();
								}
								// Evaluated once after all sections are reset, so the total
								// response reflects every reset section.
								deviceConfiguration.UserTuning.EvaluateFrequencyResponse();
							}
							responseData.Add(0);
						}
						break;
					case LinkProtocol.Opcode.TRIGGER_SET_CMD:
						{
							// The payload is id, type, status, action, parameter count,
							// parameters, and release time high byte first. Type and status are
							// stepped over, and the stored trigger keeps its own.
							byte triggerId = inData[LinkProtocol.DATA_POSITION];
							index++;
							byte triggerType = inData[index];
							byte triggerStatus = inData[index + 1];
							// index now points at the action byte, which is read only when a
							// matching general-purpose input is found.
							index += 2;
							if (deviceConfiguration == null)
							{
								responseData.Add(255);
								break;
							}
							if (deviceConfiguration.Triggers == null)
							{
								responseData.Add(255);
								break;
							}
							try
							{
								// This is the array position of the trigger with this key, not the
								// key itself, and it indexes Triggers below.
								maximumIndex = (byte)Array.FindIndex(deviceConfiguration.Triggers, x => x.Key == triggerId);
							}
							catch
							{
								responseData.Add(2);
								break;
							}
							// A key that matches nothing makes FindIndex return -1, which the byte
							// cast above turns into 255; with fewer than 255 triggers this test
							// then answers 2.
							if (maximumIndex > deviceConfiguration.Triggers.Length)
							{
								responseData.Add(2);
								break;
							}
							try
							{
								// Only CTriggerGpHiIn and CTriggerGpLoIn entries take these
								// settings. Any other trigger is left as it is and gets no reply.
								if (deviceConfiguration.Triggers[maximumIndex] is CTriggerGpHiIn)
								{
									((CTriggerGpHiIn)deviceConfiguration.Triggers[maximumIndex]).Action = inData[index++];
									// The parameter count comes before the parameters; a count of
									// 3 consumes the next three bytes.
									byte triggerParameterLength = inData[index++];
									List<byte> triggerParameter = new List<byte>();
									for (int j = 0; j < triggerParameterLength; j++)
									{
										triggerParameter.Add(inData[index++]);
									}
									((CTriggerGpHiIn)deviceConfiguration.Triggers[maximumIndex]).ActionParameter = triggerParameter.ToArray();
									((CTriggerGpHiIn)deviceConfiguration.Triggers[maximumIndex]).ReleaseTimeInMs = (ushort)((inData[index] << 8) + inData[index + 1]);
									// The release time was read high byte first just above, so
									// 0x01 0xF4 gives 256 + 244 = 500 ms.
									index += 2;
									responseData.Add(0);
								}
								else if (deviceConfiguration.Triggers[maximumIndex] is CTriggerGpLoIn)
								{
									((CTriggerGpLoIn)deviceConfiguration.Triggers[maximumIndex]).Action = inData[index++];
									// Same fields in the same order as the high-input branch
									// above.
									byte triggerParameterLength = inData[index++];
									List<byte> triggerParameter = new List<byte>();
									for (int j = 0; j < triggerParameterLength; j++)
									{
										triggerParameter.Add(inData[index++]);
									}
									((CTriggerGpLoIn)deviceConfiguration.Triggers[maximumIndex]).ActionParameter = triggerParameter.ToArray();
									((CTriggerGpLoIn)deviceConfiguration.Triggers[maximumIndex]).ReleaseTimeInMs = (ushort)((inData[index] << 8) + inData[index + 1]);
									index += 2;
									responseData.Add(0);
								}
							}
							catch
							{
								// A payload shorter than its parameter count, or any other
								// exception in the block, is answered with 2.
								responseData.Add(2);
								break;
							}
						}
						break;
					case LinkProtocol.Opcode.FEATURE_SET_CMD:
						{
							byte featureId = inData[LinkProtocol.DATA_POSITION];
							index++;
							// The data length is read high byte first, so 0x00 0x02 gives 2.
							ushort featureDataLength = (ushort)((inData[index] << 8) + inData[index + 1]);
							index += 2;
							if (deviceConfiguration == null)
							{
								responseData.Add(255);
								break;
							}
							if (deviceConfiguration.Features == null)
							{
								responseData.Add(255);
								break;
							}
							try
							{
								// The position of the matching feature, used below as the array
								// index.
								maximumIndex = (byte)Array.FindIndex(deviceConfiguration.Features, x => x.Key == featureId);
							}
							catch
							{
								responseData.Add(2);
								break;
							}
							// As for triggers, a key with no match arrives here as 255 and answers
							// 2 when the list is shorter than that.
							if (maximumIndex > deviceConfiguration.Features.Length)
							{
								responseData.Add(2);
								break;
							}
							try
							{
								// The branch follows the id from the frame, and the found entry is
								// cast to the class that id expects. A cast that fails throws
								// InvalidCastException, which the catch answers with 2.
								switch (featureId)
								{
									case 1:
										// Feature 1 takes exactly two bytes, turn-on delay then
										// turn-off delay. Any other length is ignored and gets no
										// reply.
										if (featureDataLength == 2)
										{
											((CFeatureOnOffDelay)deviceConfiguration.Features[maximumIndex]).TurnOnDelay = inData[index++];
											((CFeatureOnOffDelay)deviceConfiguration.Features[maximumIndex]).TurnOffDelay = inData[index++];
											responseData.Add(0);
										}
										break;
									// Feature 2 does not check featureDataLength; its fields are
									// read straight from the payload in a fixed order.
									case 2:
										((CFeatureVolatileDefault)deviceConfiguration.Features[maximumIndex]).MainVolume = inData[index++];
										((CFeatureVolatileDefault)deviceConfiguration.Features[maximumIndex]).CurrentSource = inData[index++];
										((CFeatureVolatileDefault)deviceConfiguration.Features[maximumIndex]).CurrentMemory = inData[index++];
										// The feature 2 payload is main volume, current source and
										// current memory, then a count of (group key, volume)
										// pairs, a count of (zone key, volume) pairs, and the user
										// tuning flag.
										int tempIndex = 0;
										// The number of (group key, volume) pairs that follow.
										int arrayLength = inData[index++];
										if (deviceConfiguration.Groups != null)
										{
											for (int j = 0; j < arrayLength; j++)
											{
												// Pairs are matched by group key, not by position.
												// An unknown key skips its value byte, so later
												// pairs stay aligned.
												tempIndex = Array.FindIndex(deviceConfiguration.Groups, x => x.Key == inData[index]);
												index++;
												// The position must also fall inside the feature's
												// GroupsVolume array, which is indexed in step with
												// Groups.
												if ((tempIndex >= 0) && (tempIndex < ((CFeatureVolatileDefault)deviceConfiguration.Features[maximumIndex]).GroupsVolume.Length))
												{
													((CFeatureVolatileDefault)deviceConfiguration.Features[maximumIndex]).GroupsVolume[tempIndex] = inData[index];
													index++;
												}
												else
												{
													// Both branches step over the volume byte, so each
													// pair always consumes exactly two bytes.
													index++;
												}
											}
										}
										else
										{
											// Without groups, the pairs are skipped whole at two
											// bytes each, so the zone list still starts at the
											// right byte.
											index += arrayLength * 2;
										}
										tempIndex = 0;
										// The zone pair count follows straight after the last
										// group pair.
										arrayLength = inData[index++];
										if (deviceConfiguration.Zones != null)
										{
											for (int j = 0; j < arrayLength; j++)
											{
												// Zones are matched by key in the same way as
												// groups.
												tempIndex = Array.FindIndex(deviceConfiguration.Zones, x => x.Key == inData[index]);
												index++;
												if ((tempIndex >= 0) && (tempIndex < ((CFeatureVolatileDefault)deviceConfiguration.Features[maximumIndex]).ZonesVolume.Length))
												{
													((CFeatureVolatileDefault)deviceConfiguration.Features[maximumIndex]).ZonesVolume[tempIndex] = inData[index];
													index++;
												}
												else
												{
													index++;
												}
											}
										}
										else
										{
											index += arrayLength * 2;
										}
										((CFeatureVolatileDefault)deviceConfiguration.Features[maximumIndex]).UserTuningEnable = inData[index++];
										// With 3 group pairs and 2 zone pairs this payload is 3 +
										// 1 + 6 + 1 + 4 + 1 = 16 bytes; FEATURE_GET_REQ reports 17
										// for the same sizes because it counts the key as well.
										responseData.Add(0);
										break;
									case 129:
										((CFeatureVOCALlite)deviceConfiguration.Features[maximumIndex]).IsEnabled = inData[index++];
										((CFeatureVOCALlite)deviceConfiguration.Features[maximumIndex]).ChannelId = inData[index++];
										// Feature 129 takes two bytes, the enabled flag then the
										// channel id, and does not check featureDataLength.
										responseData.Add(0);
										break;
									// Other feature ids are accepted silently, with no reply.
									default:
										break;
								}
							}
							catch
							{
								// Covers a failed cast and a payload shorter than the fields read,
								// both answered with 2.
								responseData.Add(2);
								break;
							}
						}
						break;
					case LinkProtocol.Opcode.GENERATOR_SET_CMD:
						{
							// Id, type and status are read at fixed positions, and index is
							// advanced past all three.
							byte generatorId = inData[LinkProtocol.DATA_POSITION];
							index++;
							byte generatorType = inData[index];
							byte generatorStatus = inData[index + 1];
							index += 2;
							if (audioDeviceConfiguration == null)
							{
								responseData.Add(255);
								break;
							}
							if (audioDeviceConfiguration.Generators == null)
							{
								responseData.Add(255);
								break;
							}
							// Generator ids are compared with the array length as 1-based numbers;
							// only the upper bound is tested.
							if (generatorId > audioDeviceConfiguration.Generators.Length)
							{
								responseData.Add(2);
								break;
							}
						}
						// When every check passes, nothing is written and responseData stays
						// empty, so the frame gets no reply.
						break;
					case LinkProtocol.Opcode.INPUT_EQUALIZER_SECTION_CMD:
						{
							sourceIndex = inData[index++];
							inputIndex = inData[index++];
							if (deviceConfiguration.InputEqualizers != null && deviceConfiguration.Sources != null && deviceConfiguration.Sources[sourceIndex - 1].InputChannels != null && sourceIndex <= deviceConfiguration.Sources.Length && inputIndex <= deviceConfiguration.Sources[sourceIndex - 1].InputChannels.Length && deviceConfiguration.InputEqualizers[sourceIndex - 1] != null)
							{
								// The section count comes right after the source and input
								// numbers, as in EQUALIZER_SECTION_CMD.
								byte sectionsLength = inData[index++];
								// The equalizer is found by InputChannelRef. If none matches,
								// List.Find returns null, and the exception that follows makes
								// Send or SendAndReceive return -1.
								for (int i = 0; i < sectionsLength && i < deviceConfiguration.InputEqualizers[sourceIndex - 1].Find(x => x.InputChannelRef.Equals(inputIndex)).Sections.Length; i++)
								{
									// Each entry uses the same 34-byte layout as output equalizer
									// sections: number, type and eight floats.
									indexCount = inData[index++];
									if (deviceConfiguration.InputEqualizers[sourceIndex - 1].Find(x => x.InputChannelRef.Equals(inputIndex)).Sections != null && indexCount <= deviceConfiguration.InputEqualizers[sourceIndex - 1].Find(x => x.InputChannelRef.Equals(inputIndex)).Sections.Length)
									{
										deviceConfiguration.InputEqualizers[sourceIndex - 1].Find(x => x.InputChannelRef.Equals(inputIndex)).Sections[indexCount - 1].Type = inData[index++];
										deviceConfiguration.InputEqualizers[sourceIndex - 1].Find(x => x.InputChannelRef.Equals(inputIndex)).Sections[indexCount - 1].Gain = DataModels.EndianBitConverter.ToSingle(inData, index);
										index += 4;
										deviceConfiguration.InputEqualizers[sourceIndex - 1].Find(x => x.InputChannelRef.Equals(inputIndex)).Sections[indexCount - 1].Frequency = DataModels.EndianBitConverter.ToSingle(inData, index);
										index += 4;
										deviceConfiguration.InputEqualizers[sourceIndex - 1].Find(x => x.InputChannelRef.Equals(inputIndex)).Sections[indexCount - 1].Q = DataModels.EndianBitConverter.ToSingle(inData, index);
										index += 4;
										deviceConfiguration.InputEqualizers[sourceIndex - 1].Find(x => x.InputChannelRef.Equals(inputIndex)).Sections[indexCount - 1].B2 = DataModels.EndianBitConverter.ToSingle(inData, index);
										index += 4;
										deviceConfiguration.InputEqualizers[sourceIndex - 1].Find(x => x.InputChannelRef.Equals(inputIndex)).Sections[indexCount - 1].B1 = DataModels.EndianBitConverter.ToSingle(inData, index);
										index += 4;
										deviceConfiguration.InputEqualizers[sourceIndex - 1].Find(x => x.InputChannelRef.Equals(inputIndex)).Sections[indexCount - 1].B0 = DataModels.EndianBitConverter.ToSingle(inData, index);
										index += 4;
										deviceConfiguration.InputEqualizers[sourceIndex - 1].Find(x => x.InputChannelRef.Equals(inputIndex)).Sections[indexCount - 1].A2 = DataModels.EndianBitConverter.ToSingle(inData, index);
										index += 4;
										deviceConfiguration.InputEqualizers[sourceIndex - 1].Find(x => x.InputChannelRef.Equals(inputIndex)).Sections[indexCount - 1].A1 = DataModels.EndianBitConverter.ToSingle(inData, index);
										index += 4;
										// A0 is fixed at 1.0 here too. No mirroring happens for
										// input equalizer sections.
										deviceConfiguration.InputEqualizers[sourceIndex - 1].Find(x => x.InputChannelRef.Equals(inputIndex)).Sections[indexCount - 1].A0 = 1.0f;
									}
								}
							}
						}
						break;
					case LinkProtocol.Opcode.INPUT_EQUALIZER_TYPE_CMD:
						sourceIndex = inData[index++];
						inputIndex = inData[index++];
						if (deviceConfiguration.InputEqualizers != null && deviceConfiguration.Sources != null && deviceConfiguration.Sources[sourceIndex - 1].InputChannels != null && sourceIndex <= deviceConfiguration.Sources.Length && inputIndex <= deviceConfiguration.Sources[sourceIndex - 1].InputChannels.Length && deviceConfiguration.InputEqualizers[sourceIndex - 1] != null)
						{
							// Find picks the equalizer whose InputChannelRef equals the input
							// number; when none matches it returns null and setting Type throws
							// out to Send.
							deviceConfiguration.InputEqualizers[sourceIndex - 1].Find(x => x.InputChannelRef.Equals(inputIndex)).Type = inData[index];
						}
						break;
					case LinkProtocol.Opcode.INPUT_EQUALIZER_BYPASS_RESTORE_ACKCMD:
						sourceIndex = inData[index++];
						inputIndex = inData[index++];
						// Each missing part or out-of-range number answers 255 in this case, where
						// INPUTCHANNEL_REQ answers 2 for a number that is too large.
						if (deviceConfiguration.Sources == null)
						{
							responseData.Add(255);
						}
						else if (sourceIndex > deviceConfiguration.Sources.Length)
						{
							responseData.Add(255);
						}
						else if (deviceConfiguration.Sources[sourceIndex - 1].InputChannels == null)
						{
							responseData.Add(255);
						}
						else if (inputIndex > deviceConfiguration.Sources[sourceIndex - 1].InputChannels.Length)
						{
							responseData.Add(255);
						}
						else if (deviceConfiguration.InputEqualizers == null)
						{
							responseData.Add(255);
						}
						else if (deviceConfiguration.InputEqualizers[sourceIndex - 1] == null)
						{
							responseData.Add(255);
						}
						else
						{
							// Find returns null when no equalizer has this InputChannelRef, and
							// the Bypass or Sections access below then throws out to Send.
							IInputEqualizer iequalizer = deviceConfiguration.InputEqualizers[sourceIndex - 1].Find(x => x.InputChannelRef.Equals(inputIndex));
							// The same bypass values apply. A reset here synthesizes each section
							// but evaluates no frequency response.
							if (inData[index] == 1 || inData[index] == 0)
							{
								iequalizer.Bypass = inData[index];
							}
							else if (inData[index] == 0xFF)
							{
								for (int i = 0; i < iequalizer.Sections.Length; i++)
								{
									if (iequalizer.Type == 1)
									{
										iequalizer.Sections[i].Type = iequalizer.Sections[i].TypeMaskCollection[0];
									}
									else if (iequalizer.Type == 2)
									{
										iequalizer.Sections[i].Type = 1;
									}
									iequalizer.Sections[i].SetDefault();
									iequalizer.Sections[i].Synthesis();
								}
							}
							// Values other than 0, 1 and 0xFF are acknowledged with 0 and change
							// nothing, as for the output equalizer.
							responseData.Add(0);
						}
						break;
					case LinkProtocol.Opcode.INPUT_DELAY_SAMPLES_CMD:
						sourceIndex = inData[index++];
						inputIndex = inData[index++];
						// Read before the checks, so a payload too short for the float throws even
						// for an input that would be rejected.
						float inputDelayInSamples = DataModels.EndianBitConverter.ToSingle(inData, index);
						if (deviceConfiguration.InputDelays != null && deviceConfiguration.Sources != null && deviceConfiguration.Sources[sourceIndex - 1].InputChannels != null && sourceIndex <= deviceConfiguration.Sources.Length && inputIndex <= deviceConfiguration.Sources[sourceIndex - 1].InputChannels.Length && deviceConfiguration.InputDelays[sourceIndex - 1] != null)
						{
							// Requests above the input's MaximumDelayInSamples are cut to that
							// maximum. For example, a maximum of 480 and a request of 500 store
							// 480. Smaller values, including negative ones, are stored as sent.
							if (inputDelayInSamples > deviceConfiguration.Sources[sourceIndex - 1].InputChannels[inputIndex - 1].MaximumDelayInSamples)
							{
								deviceConfiguration.InputDelays[sourceIndex - 1].Find(x => x.InputChannelRef.Equals(inputIndex)).DelayInSamples = deviceConfiguration.Sources[sourceIndex - 1].InputChannels[inputIndex - 1].MaximumDelayInSamples;
							}
							else
							{
								// Find by InputChannelRef picks the delay to write; a null result
								// makes the assignment throw.
								deviceConfiguration.InputDelays[sourceIndex - 1].Find(x => x.InputChannelRef.Equals(inputIndex)).DelayInSamples = inputDelayInSamples;
							}
						}
						break;
					case LinkProtocol.Opcode.SYSTEM_QUERY_REQ:
						// No status byte is added before the query payload here, unlike
						// DEVICE_REQ, which starts its reply with 0.
						if (deviceConfiguration == null)
						{
							responseData.Add(255);
						}
						else if (deviceConfiguration.Device == null)
						{
							responseData.Add(255);
						}
						else
						{
							responseData.AddRange(DeviceLink.GetQuery(deviceConfiguration.Device));
						}
						break;
					case LinkProtocol.Opcode.SYSTEM_BOOT_ACKCMD:
						// Always answers 255, with or without a loaded configuration.
						responseData.Add(255);
						break;
					case LinkProtocol.Opcode.DEVICE_REQ:
						if (deviceConfiguration == null)
						{
							responseData.Add(255);
						}
						else if (deviceConfiguration.Device == null)
						{
							responseData.Add(255);
						}
						else
						{
							// Status 0 comes first, then the device fields in a fixed order that
							// the reader has to follow exactly.
							responseData.Add(0);
							// ProductCode and UniqueDeviceIdentifier are sent as raw UTF-8 with no
							// length byte, so the reader has to know their sizes.
							responseData.AddRange(Encoding.UTF8.GetBytes(deviceConfiguration.Device.ProductCode));
							// TagLength goes out before the tag, giving the reader the padded size
							// in characters.
							responseData.Add(deviceConfiguration.Device.TagLength);
							// The tag is sent as UTF-16 and padded with zero pairs up to TagLength
							// characters. For example, TagLength 16 and "Main" give 8 bytes plus
							// 24 zero bytes. A tag longer than TagLength is sent whole with no
							// padding.
							responseData.AddRange(Encoding.Unicode.GetBytes(deviceConfiguration.Device.Tag));
							for (int i = 0; i < (deviceConfiguration.Device.TagLength - deviceConfiguration.Device.Tag.Length); i++)
							{
								responseData.Add(0);
								responseData.Add(0);
							}
							responseData.Add(deviceConfiguration.Device.HardwareRevision);
							responseData.AddRange(Encoding.UTF8.GetBytes(deviceConfiguration.Device.UniqueDeviceIdentifier));
							// Convert.ToByte throws OverflowException for any version component
							// outside 0 to 255, and Send or SendAndReceive then return -1.
							responseData.Add(Convert.ToByte(deviceConfiguration.Device.FirmwareVersion.Major));
							responseData.Add(Convert.ToByte(deviceConfiguration.Device.FirmwareVersion.Minor));
							responseData.Add(Convert.ToByte(deviceConfiguration.Device.FirmwareVersion.Build));
							responseData.Add(Convert.ToByte(deviceConfiguration.Device.FirmwareVersion.Revision));
							responseData.Add(deviceConfiguration.Device.DeviceLinkDelayInMs);
							// A count byte followed by one byte per sampling frequency mask; the
							// count is cast to byte.
							responseData.Add((byte)deviceConfiguration.Device.SamplingFrequencyMaskCollection.Length);
							foreach (byte samplingFrequencyMask in deviceConfiguration.Device.SamplingFrequencyMaskCollection)
							{
								responseData.Add(samplingFrequencyMask);
							}
							// The current sampling frequency follows the masks;
							// DEVICE_SAMPLINGFREQUENCY_ACKCMD writes this same field.
							responseData.Add(deviceConfiguration.Device.SamplingFrequency);
							// The volume limits and the current volume follow, the last of which
							// DEVICE_VOLUME_CMD stores without checking against the limits.
							responseData.Add(deviceConfiguration.Device.MinimumVolume);
							responseData.Add(deviceConfiguration.Device.MaximumVolume);
							responseData.Add(deviceConfiguration.Device.Volume);
							// Each count is sent as 0 when its array is null, and cast to a byte
							// otherwise.
							if (deviceConfiguration.Sources == null)
							{
								responseData.Add(0);
							}
							else
							{
								// The byte cast keeps only the low eight bits, so 300 sources
								// would be sent as 44.
								responseData.Add((byte)deviceConfiguration.Sources.Length);
							}
							// The current source sits between the source count and the output
							// count.
							responseData.Add(deviceConfiguration.Device.CurrentSource);
							if (deviceConfiguration.OutputChannels == null)
							{
								responseData.Add(0);
							}
							else
							{
								responseData.Add((byte)deviceConfiguration.OutputChannels.Length);
							}
							if (deviceConfiguration.Zones == null)
							{
								responseData.Add(0);
							}
							else
							{
								responseData.Add((byte)deviceConfiguration.Zones.Length);
							}
							if (deviceConfiguration.Groups == null)
							{
								responseData.Add(0);
							}
							else
							{
								responseData.Add((byte)deviceConfiguration.Groups.Length);
							}
							if (deviceConfiguration.Memories == null)
							{
								responseData.Add(0);
							}
							else
							{
								responseData.Add((byte)deviceConfiguration.Memories.Length);
							}
							// The current memory closes the reply, after the memory count.
							responseData.Add(deviceConfiguration.Device.CurrentMemory);
						}
						break;
					case LinkProtocol.Opcode.DEVICE_PING_REQ:
						// The ping never tests deviceConfiguration, so it answers 0 even when no
						// file is open.
						responseData.Add(0);
						// PING_TIMEOUT has no initializer and the constructor does not set it, so
						// these two bytes are always 0, followed by an empty news block.
						responseData.Add(DataModels.EndianBitConverter.GetBytes(PING_TIMEOUT)[1]);
						responseData.Add(DataModels.EndianBitConverter.GetBytes(PING_TIMEOUT)[0]);
						responseData.Add(PING_NEWS_LENGTH);
						responseData.AddRange(PING_NEWS);
						break;
					case LinkProtocol.Opcode.DEVICE_SAMPLINGFREQUENCY_ACKCMD:
						if (deviceConfiguration == null)
						{
							responseData.Add(255);
							break;
						}
						if (deviceConfiguration.Device == null)
						{
							responseData.Add(255);
							break;
						}
						// Stored as sent, with no check against SamplingFrequencyMaskCollection.
						deviceConfiguration.Device.SamplingFrequency = inData[LinkProtocol.DATA_POSITION];
						responseData.Add(0);
						break;
					case LinkProtocol.Opcode.DEVICE_CURRENTSOURCE_ACKCMD:
						if (deviceConfiguration == null)
						{
							responseData.Add(255);
							break;
						}
						if (deviceConfiguration.Device == null)
						{
							responseData.Add(255);
							break;
						}
						// Stored as sent; the value is not checked against the number of sources.
						deviceConfiguration.Device.CurrentSource = inData[LinkProtocol.DATA_POSITION];
						responseData.Add(0);
						break;
					case LinkProtocol.Opcode.DEVICE_CURRENTMEMORY_ACKCMD:
						if (deviceConfiguration == null)
						{
							responseData.Add(255);
							break;
						}
						if (deviceConfiguration.Device == null)
						{
							responseData.Add(255);
							break;
						}
						// Stored as sent; the value is not checked against the number of memories.
						deviceConfiguration.Device.CurrentMemory = inData[LinkProtocol.DATA_POSITION];
						responseData.Add(0);
						break;
					case LinkProtocol.Opcode.DEVICE_FINALIZE_ACKCMD:
						// Always answers 255, like SYSTEM_BOOT_ACKCMD.
						responseData.Add(255);
						break;
					case LinkProtocol.Opcode.DEVICE_RESETFACTORYDEFAULT_ACKCMD:
						if (deviceConfiguration == null)
						{
							responseData.Add(255);
							break;
						}
						// Restores the live configuration from the copy taken at open, undoing
						// every change made since.
						deviceConfiguration.SetDeviceConfiguration(defaultDeviceConfiguration);
						// isSynchronizating is left as it is, so a reset during a sync leaves the
						// sync active.
						responseData.Add(0);
						break;
					case LinkProtocol.Opcode.DEVICE_SYNC_START_ACKCMD:
						// While this flag is set, writes to a bridged master are not mirrored,
						// disabling an item does not restore its defaults, and bridging changes
						// only the Bridge flag.
						isSynchronizating = true;
						responseData.Add(0);
						break;
					case LinkProtocol.Opcode.DEVICE_SYNC_END_ACKCMD:
						// Only the flag is cleared; nothing is reconciled between bridged pairs
						// that were written separately during the sync.
						isSynchronizating = false;
						responseData.Add(0);
						break;
					case LinkProtocol.Opcode.INPUTCHANNEL_REQ:
						{
							// Both numbers are read at fixed offsets from DATA_POSITION; index is
							// not used in this case.
							sourceIndex = inData[LinkProtocol.DATA_POSITION];
							inputIndex = inData[LinkProtocol.DATA_POSITION + 1];
							ISource source = null;
							IInputChannel inputChannel = null;
							if (deviceConfiguration == null)
							{
								responseData.Add(255);
								break;
							}
							if (deviceConfiguration.Sources == null)
							{
								responseData.Add(255);
								break;
							}
							// A number past the end answers 2, while a missing table answers 255.
							if (sourceIndex > deviceConfiguration.Sources.Length)
							{
								responseData.Add(2);
								break;
							}
							source = deviceConfiguration.Sources[sourceIndex - 1];
							if (source.InputChannels == null)
							{
								responseData.Add(255);
								break;
							}
							if (inputIndex > source.InputChannels.Length)
							{
								responseData.Add(2);
								break;
							}
							inputChannel = source.InputChannels[inputIndex - 1];
							// With TagLength 8, 2 scale entries and 3 info bytes, this reply is 46
							// bytes: 1 + 1 + 16 + 4 + 1 + 1 + 1 + 8 + 4 + 1 + 4 + 1 + 3.
							responseData.Add(0);
							responseData.Add(inputChannel.TagLength);
							responseData.AddRange(Encoding.Unicode.GetBytes(inputChannel.Tag));
							// Padding works as in DEVICE_REQ, with zero pairs up to TagLength
							// characters.
							for (int i = 0; i < (inputChannel.TagLength - inputChannel.Tag.Length); i++)
							{
								responseData.Add(0);
								responseData.Add(0);
							}
							// Paint goes out as four bytes in the converter's own order, [0] to
							// [3], not in the [1]-then-[0] order used for the frame length.
							responseData.Add(DataModels.EndianBitConverter.GetBytes(inputChannel.Paint)[0]);
							responseData.Add(DataModels.EndianBitConverter.GetBytes(inputChannel.Paint)[1]);
							responseData.Add(DataModels.EndianBitConverter.GetBytes(inputChannel.Paint)[2]);
							responseData.Add(DataModels.EndianBitConverter.GetBytes(inputChannel.Paint)[3]);
							// The enabled flag and the digital clip flag follow the Paint bytes.
							responseData.Add(inputChannel.IsEnabled);
							responseData.Add(inputChannel.DigitalClipEnabled);
							// A null scale is sent as a count of 0 with no entries.
							if (inputChannel.SensitivityScale == null)
							{
								responseData.Add(0);
							}
							else
							{
								// Otherwise a count byte and four bytes per scale value, each in
								// converter order.
								responseData.Add((byte)inputChannel.SensitivityScale.Length);
								for (int i = 0; i < inputChannel.SensitivityScale.Length; i++)
								{
									responseData.Add(DataModels.EndianBitConverter.GetBytes(inputChannel.SensitivityScale[i])[0]);
									responseData.Add(DataModels.EndianBitConverter.GetBytes(inputChannel.SensitivityScale[i])[1]);
									responseData.Add(DataModels.EndianBitConverter.GetBytes(inputChannel.SensitivityScale[i])[2]);
									responseData.Add(DataModels.EndianBitConverter.GetBytes(inputChannel.SensitivityScale[i])[3]);
								}
							}
							responseData.Add(DataModels.EndianBitConverter.GetBytes(inputChannel.SensitivityFactor)[0]);
							responseData.Add(DataModels.EndianBitConverter.GetBytes(inputChannel.SensitivityFactor)[1]);
							responseData.Add(DataModels.EndianBitConverter.GetBytes(inputChannel.SensitivityFactor)[2]);
							responseData.Add(DataModels.EndianBitConverter.GetBytes(inputChannel.SensitivityFactor)[3]);
							// The current sensitivity byte, as INPUTCHANNEL_SENSITIVITY_CMD stores
							// it.
							responseData.Add(inputChannel.Sensitivity);
							responseData.Add(DataModels.EndianBitConverter.GetBytes(inputChannel.MaximumDelayInSamples)[0]);
							responseData.Add(DataModels.EndianBitConverter.GetBytes(inputChannel.MaximumDelayInSamples)[1]);
							responseData.Add(DataModels.EndianBitConverter.GetBytes(inputChannel.MaximumDelayInSamples)[2]);
							responseData.Add(DataModels.EndianBitConverter.GetBytes(inputChannel.MaximumDelayInSamples)[3]);
							// Info goes out as a count byte and the raw bytes
							// INPUTCHANNEL_INFO_CMD stored.
							responseData.Add((byte)inputChannel.Info.Count);
							responseData.AddRange(inputChannel.Info);
						}
						break;
					case LinkProtocol.Opcode.INPUTCHANNEL_DIGITALCLIP_REQ:
						sourceIndex = inData[LinkProtocol.DATA_POSITION];
						inputIndex = inData[LinkProtocol.DATA_POSITION + 1];
						if (deviceConfiguration == null)
						{
							responseData.Add(255);
						}
						else if (deviceConfiguration.Sources == null)
						{
							responseData.Add(255);
						}
						else if (sourceIndex > deviceConfiguration.Sources.Length)
						{
							// Too large a source number answers 2 and a missing table 255, as in
							// INPUTCHANNEL_REQ.
							responseData.Add(2);
						}
						else if (deviceConfiguration.Sources[sourceIndex - 1].InputChannels == null)
						{
							responseData.Add(255);
						}
						else if (inputIndex > deviceConfiguration.Sources[sourceIndex - 1].InputChannels.Length)
						{
							responseData.Add(2);
						}
						else
						{
							// Input 0 passed every test above, so it reaches this point and is
							// treated as the request for every input.
							responseData.Add(0);
							// Input number 0 asks for every input of the source and is answered
							// with a count and one zero byte per input. A single input is answered
							// with count 1 and 0xFF.
							if (inputIndex == 0)
							{
								responseData.Add((byte)deviceConfiguration.Sources[sourceIndex - 1].InputChannels.Length);
								for (int i = 0; i < deviceConfiguration.Sources[sourceIndex - 1].InputChannels.Length; i++)
								{
									responseData.Add(0);
								}
							}
							else
							{
								responseData.Add(1);
								responseData.Add(0xFF);
							}
						}
						break;
					case LinkProtocol.Opcode.INPUTCHANNEL_ISENABLED_ACKCMD:
						{
							sourceIndex = inData[LinkProtocol.DATA_POSITION];
							inputIndex = inData[LinkProtocol.DATA_POSITION + 1];
							// All three bytes are read at fixed offsets from DATA_POSITION.
							byte isEnabled = inData[LinkProtocol.DATA_POSITION + 2];
							if (deviceConfiguration == null)
							{
								responseData.Add(255);
							}
							else if (deviceConfiguration.Sources == null)
							{
								responseData.Add(255);
							}
							else if (sourceIndex > deviceConfiguration.Sources.Length)
							{
								responseData.Add(2);
							}
							else if (deviceConfiguration.Sources[sourceIndex - 1].InputChannels == null)
							{
								responseData.Add(255);
							}
							else if (inputIndex > deviceConfiguration.Sources[sourceIndex - 1].InputChannels.Length)
							{
								responseData.Add(2);
							}
							else
							{
								// Turning an enabled input off outside a sync restores it to the
								// loaded defaults. This covers the channel settings, its send on
								// every output, and its input equalizer and delay when they exist.
								// The flag is stored afterwards, so a later enable starts from
								// those defaults.
								if (!isSynchronizating && deviceConfiguration.Sources[sourceIndex - 1].InputChannels[inputIndex - 1].IsEnabled == 1 && isEnabled == 0)
								{
									// The default channel is cast to CInputChannel before it is
									// passed on; an entry of another class makes the cast throw.
									deviceConfiguration.SetInputChannel((CInputChannel)defaultDeviceConfiguration.Sources[sourceIndex - 1].InputChannels[inputIndex - 1], sourceIndex, inputIndex);
									// Runs over every output column for this one input.
									for (int o = 0; o < (deviceConfiguration.OutputChannels.Length); o++)
									{
										// Only this input's column in each mixer row is restored;
										// the sends of other inputs stay.
										deviceConfiguration.Mixers[sourceIndex - 1, o].Sends[inputIndex - 1] = defaultDeviceConfiguration.Mixers[sourceIndex - 1, o].Sends[inputIndex - 1];
									}
									// Exists matches on both SourceRef and InputChannelRef, while
									// the default lookup matches InputChannelRef alone within the
									// same source's list.
									if (deviceConfiguration.InputEqualizers != null && sourceIndex <= deviceConfiguration.InputEqualizers.Length && deviceConfiguration.InputEqualizers[sourceIndex - 1].Exists(x => x.SourceRef == sourceIndex && x.InputChannelRef == inputIndex))
									{
										deviceConfiguration.SetInputEqualizer(defaultDeviceConfiguration.InputEqualizers[sourceIndex - 1].Find(x => (x.InputChannelRef == inputIndex)), sourceIndex, inputIndex);
									}
									if (deviceConfiguration.InputDelays != null && sourceIndex <= deviceConfiguration.InputDelays.Length && deviceConfiguration.InputDelays[sourceIndex - 1].Exists(x => x.SourceRef == sourceIndex && x.InputChannelRef == inputIndex))
									{
										deviceConfiguration.SetInputDelay(defaultDeviceConfiguration.InputDelays[sourceIndex - 1].Find(x => (x.InputChannelRef == inputIndex)), sourceIndex, inputIndex);
									}
								}
								deviceConfiguration.Sources[sourceIndex - 1].InputChannels[inputIndex - 1].IsEnabled = isEnabled;
								responseData.Add(0);
							}
						}
						break;
					case LinkProtocol.Opcode.OUTPUTCHANNEL_REQ:
						{
							outputIndex = inData[LinkProtocol.DATA_POSITION];
							IOutputChannel outputChannel = null;
							if (deviceConfiguration == null)
							{
								responseData.Add(255);
								break;
							}
							if (deviceConfiguration.OutputChannels == null)
							{
								responseData.Add(255);
								break;
							}
							if (outputIndex > deviceConfiguration.OutputChannels.Length)
							{
								responseData.Add(2);
								break;
							}
							outputChannel = deviceConfiguration.OutputChannels[outputIndex - 1];
							// The layout is tag, Paint, volume limits, mute, solo, clip, bridge
							// partner, bridge state, maximum delay and info, with the enabled flag
							// last rather than after Paint as in INPUTCHANNEL_REQ.
							responseData.Add(0);
							responseData.Add(outputChannel.TagLength);
							responseData.AddRange(Encoding.Unicode.GetBytes(outputChannel.Tag));
							for (int i = 0; i < (outputChannel.TagLength - outputChannel.Tag.Length); i++)
							{
								responseData.Add(0);
								responseData.Add(0);
							}
							responseData.Add(DataModels.EndianBitConverter.GetBytes(outputChannel.Paint)[0]);
							responseData.Add(DataModels.EndianBitConverter.GetBytes(outputChannel.Paint)[1]);
							responseData.Add(DataModels.EndianBitConverter.GetBytes(outputChannel.Paint)[2]);
							responseData.Add(DataModels.EndianBitConverter.GetBytes(outputChannel.Paint)[3]);
							responseData.Add(outputChannel.MinimumVolume);
							responseData.Add(outputChannel.MaximumVolume);
							responseData.Add(outputChannel.Mute);
							responseData.Add(outputChannel.Solo);
							responseData.Add(outputChannel.DigitalClipEnabled);
							// Both bridge fields go out as stored, so after bridging a reader sees
							// 1 on the master and 2 on its partner.
							responseData.Add(outputChannel.BridgeConfiguration);
							responseData.Add(outputChannel.Bridge);
							responseData.Add(DataModels.EndianBitConverter.GetBytes(outputChannel.MaximumDelayInSamples)[0]);
							responseData.Add(DataModels.EndianBitConverter.GetBytes(outputChannel.MaximumDelayInSamples)[1]);
							responseData.Add(DataModels.EndianBitConverter.GetBytes(outputChannel.MaximumDelayInSamples)[2]);
							responseData.Add(DataModels.EndianBitConverter.GetBytes(outputChannel.MaximumDelayInSamples)[3]);
							responseData.Add((byte)outputChannel.Info.Count);
							responseData.AddRange(outputChannel.Info);
							responseData.Add(outputChannel.IsEnabled);
						}
						break;
					case LinkProtocol.Opcode.OUTPUTCHANNEL_DIGITALCLIP_REQ:
						outputIndex = inData[LinkProtocol.DATA_POSITION];
						if (deviceConfiguration == null)
						{
							responseData.Add(255);
						}
						else if (deviceConfiguration.OutputChannels == null)
						{
							responseData.Add(255);
						}
						else if (outputIndex > deviceConfiguration.OutputChannels.Length)
						{
							responseData.Add(2);
						}
						else
						{
							// Unlike the input clip reply, no count byte comes before the
							// per-output bytes.
							responseData.Add(0);
							// Output number 0 asks for every output, one zero byte each. A single
							// output is answered with one zero byte.
							if (outputIndex == 0)
							{
								for (int o = 0; o < deviceConfiguration.OutputChannels.Length; o++)
								{
									responseData.Add(0);
								}
							}
							else
							{
								responseData.Add(0);
							}
						}
						break;
					case LinkProtocol.Opcode.OUTPUTCHANNEL_BRIDGE_ACKCMD:
						{
							outputIndex = inData[LinkProtocol.DATA_POSITION];
							// The wanted bridge state. Only the changes from 0 to 1 and from 1 to
							// 0 move data between the pair; any other pair of values stores the
							// flag alone.
							byte isBridged = inData[LinkProtocol.DATA_POSITION + 1];
							if (deviceConfiguration == null)
							{
								responseData.Add(255);
							}
							else if (deviceConfiguration.OutputChannels == null)
							{
								responseData.Add(255);
							}
							else if (outputIndex > deviceConfiguration.OutputChannels.Length)
							{
								responseData.Add(2);
							}
							else
							{
								// Bridge state only changes for outputs that have a partner. For
								// an output whose BridgeConfiguration is 0, the command is
								// acknowledged with 0 and nothing is stored.
								if (deviceConfiguration.OutputChannels[outputIndex - 1].BridgeConfiguration != 0)
								{
									// During a sync only the flag below is stored. The partner is
									// neither overwritten nor reset, so it keeps whatever values
									// the sync sends for it.
									if (!isSynchronizating)
									{
										byte BridgeIndex = deviceConfiguration.OutputChannels[outputIndex - 1].BridgeConfiguration;
										// Bridging (Bridge 0 to 1) does several things. The
										// partner drops out of every group and zone it was listed
										// in on its own. It is then added to each zone that holds
										// this output, and it takes on this output's mute, solo,
										// sends, crossover, equalizer, delay, level and info.
										// Bridge 2 then marks the partner as the other half of the
										// pair.
										if (deviceConfiguration.OutputChannels[outputIndex - 1].Bridge == 0 && isBridged == 1)
										{
											// Every group is searched for the partner's number,
											// including groups that do not list this output.
											for (int o = 0; o < deviceConfiguration.Groups.Length; o++)
											{
												for (int x = 0; x < deviceConfiguration.Groups[o].GroupOutputChannelRefs.Count; x++)
												{
													// Refs are matched here against the 1-based output
													// number but filled elsewhere with output Key
													// values, so the two must coincide for the partner
													// to be found.
													if (deviceConfiguration.Groups[o].GroupOutputChannelRefs[x] == BridgeIndex)
													{
														deviceConfiguration.Groups[o].GroupOutputChannelRefs.RemoveAt(x);
														// Step back after RemoveAt so the element that slid
														// into slot x is tested too. Without this, the
														// second of two adjacent matches would stay in the
														// list.
														x--;
													}
												}
											}
											// Zones are cleaned of the partner in the same way
											// before it is added back next to this output.
											for (int o = 0; o < deviceConfiguration.Zones.Length; o++)
											{
												for (int x = 0; x < deviceConfiguration.Zones[o].ZoneOutputChannelRefs.Count; x++)
												{
													if (deviceConfiguration.Zones[o].ZoneOutputChannelRefs[x] == BridgeIndex)
													{
														deviceConfiguration.Zones[o].ZoneOutputChannelRefs.RemoveAt(x);
														x--;
													}
												}
											}
											// This must follow the removal loops. Removing the
											// partner first and then adding it next to this output
											// leaves each zone with the partner exactly once.
											for (int o = 0; o < deviceConfiguration.Zones.Length; o++)
											{
												for (int x = 0; x < deviceConfiguration.Zones[o].ZoneOutputChannelRefs.Count; x++)
												{
													// Each listing of this output appends the partner's
													// key once, so a zone that named this output twice
													// gains the partner twice.
													if (deviceConfiguration.Zones[o].ZoneOutputChannelRefs[x] == outputIndex)
													{
														deviceConfiguration.Zones[o].ZoneOutputChannelRefs.Add(deviceConfiguration.OutputChannels[BridgeIndex - 1].Key);
													}
												}
											}
											// The partner's tag returns to its loaded default,
											// while its audio settings are copied from this
											// output.
											deviceConfiguration.OutputChannels[BridgeIndex - 1].Tag = defaultDeviceConfiguration.OutputChannels[BridgeIndex - 1].Tag;
											// Mute and solo are copied at bridging time; later
											// changes reach the partner through the mirroring in
											// the mute and solo commands.
											deviceConfiguration.OutputChannels[BridgeIndex - 1].Mute = deviceConfiguration.OutputChannels[outputIndex - 1].Mute;
											deviceConfiguration.OutputChannels[BridgeIndex - 1].Solo = deviceConfiguration.OutputChannels[outputIndex - 1].Solo;
											// Sends are copied for every source row, so the
											// partner mixes exactly like this output.
											for (int i = 0; i < deviceConfiguration.Sources.Length; i++)
											{
												// CopyTo writes the elements into the partner's
												// existing send array, starting at position 0.
												deviceConfiguration.Mixers[i, outputIndex - 1].Sends.CopyTo(deviceConfiguration.Mixers[i, BridgeIndex - 1].Sends, 0);
											}
											// Per-memory settings are copied for every memory row.
											// The partner keeps its own time of flight; only
											// samples and correction are copied.
											for (int i = 0; i < deviceConfiguration.Memories.Length; i++)
											{
												deviceConfiguration.Crossovers[i, outputIndex - 1].CopyTo(deviceConfiguration.Crossovers[i, BridgeIndex - 1]);
												deviceConfiguration.Equalizers[i, outputIndex - 1].CopyTo(deviceConfiguration.Equalizers[i, BridgeIndex - 1]);
												deviceConfiguration.Delays[i, BridgeIndex - 1].DelayInSamples = deviceConfiguration.Delays[i, outputIndex - 1].DelayInSamples;
												deviceConfiguration.Delays[i, BridgeIndex - 1].DelayCorrection = deviceConfiguration.Delays[i, outputIndex - 1].DelayCorrection;
												deviceConfiguration.Levels[i, BridgeIndex - 1].Level = deviceConfiguration.Levels[i, outputIndex - 1].Level;
											}
											deviceConfiguration.OutputChannels[BridgeIndex - 1].Info = deviceConfiguration.OutputChannels[outputIndex - 1].Info;
											deviceConfiguration.OutputChannels[BridgeIndex - 1].Bridge = 2;
										}
										else if (deviceConfiguration.OutputChannels[outputIndex - 1].Bridge == 1 && isBridged == 0)
										{
											// Unbridging restores the partner's channel from the
											// defaults through SetOutputChannel, then its mixer,
											// crossover, equalizer, delay and level cells below.
											deviceConfiguration.SetOutputChannel(defaultDeviceConfiguration.OutputChannels[BridgeIndex - 1], BridgeIndex, true, true);
											for (int i = 0; i < deviceConfiguration.Sources.Length; i++)
											{
												// The source's Key is passed as its number, paired
												// with row i of the default mixers.
												deviceConfiguration.SetMixer(defaultDeviceConfiguration.Mixers[i, BridgeIndex - 1], deviceConfiguration.Sources[i].Key, BridgeIndex);
											}
											for (int i = 0; i < deviceConfiguration.Memories.Length; i++)
											{
												// Memory keys serve as 1-based rows into the default
												// tables.
												deviceConfiguration.SetCrossover(defaultDeviceConfiguration.Crossovers[deviceConfiguration.Memories[i].Key - 1, BridgeIndex - 1], deviceConfiguration.Memories[i].Key, BridgeIndex);
												deviceConfiguration.SetEqualizer(defaultDeviceConfiguration.Equalizers[deviceConfiguration.Memories[i].Key - 1, BridgeIndex - 1], deviceConfiguration.Memories[i].Key, BridgeIndex);
												deviceConfiguration.SetDelay(defaultDeviceConfiguration.Delays[deviceConfiguration.Memories[i].Key - 1, BridgeIndex - 1], deviceConfiguration.Memories[i].Key, BridgeIndex);
												deviceConfiguration.SetLevel(defaultDeviceConfiguration.Levels[deviceConfiguration.Memories[i].Key - 1, BridgeIndex - 1], deviceConfiguration.Memories[i].Key, BridgeIndex);
											}
											// The partner's Bridge returns to 0, undoing the 2 set
											// when the pair was formed.
											deviceConfiguration.OutputChannels[BridgeIndex - 1].Bridge = 0;
										}
									}
									// Stored last so the tests above still see the previous Bridge
									// value.
									deviceConfiguration.OutputChannels[outputIndex - 1].Bridge = isBridged;
								}
								// Status 0 is sent for every number that passed the tests, whether
								// or not anything changed.
								responseData.Add(0);
							}
						}
						break;
					case LinkProtocol.Opcode.OUTPUTCHANNEL_ISENABLED_ACKCMD:
						{
							outputIndex = inData[LinkProtocol.DATA_POSITION];
							byte isEnabled = inData[LinkProtocol.DATA_POSITION + 1];
							if (deviceConfiguration == null)
							{
								responseData.Add(255);
							}
							else if (deviceConfiguration.OutputChannels == null)
							{
								responseData.Add(255);
							}
							else if (outputIndex > deviceConfiguration.OutputChannels.Length)
							{
								responseData.Add(2);
							}
							else
							{
								// Disabling an enabled output outside a sync restores the channel
								// and its mixer, crossover, equalizer, delay and level cells for
								// every source and memory.
								if (!isSynchronizating && deviceConfiguration.OutputChannels[outputIndex - 1].IsEnabled == 1 && isEnabled == 0)
								{
									deviceConfiguration.SetOutputChannel(defaultDeviceConfiguration.OutputChannels[outputIndex - 1], outputIndex, true, true);
									for (int i = 0; i < deviceConfiguration.Sources.Length; i++)
									{
										// Source keys serve as 1-based rows into the default
										// mixers, as memory keys do for the per-memory tables.
										deviceConfiguration.SetMixer(defaultDeviceConfiguration.Mixers[deviceConfiguration.Sources[i].Key - 1, outputIndex - 1], deviceConfiguration.Sources[i].Key, outputIndex);
									}
									for (int i = 0; i < deviceConfiguration.Memories.Length; i++)
									{
										deviceConfiguration.SetCrossover(defaultDeviceConfiguration.Crossovers[deviceConfiguration.Memories[i].Key - 1, outputIndex - 1], deviceConfiguration.Memories[i].Key, outputIndex);
										deviceConfiguration.SetEqualizer(defaultDeviceConfiguration.Equalizers[deviceConfiguration.Memories[i].Key - 1, outputIndex - 1], deviceConfiguration.Memories[i].Key, outputIndex);
										deviceConfiguration.SetDelay(defaultDeviceConfiguration.Delays[deviceConfiguration.Memories[i].Key - 1, outputIndex - 1], deviceConfiguration.Memories[i].Key, outputIndex);
										deviceConfiguration.SetLevel(defaultDeviceConfiguration.Levels[deviceConfiguration.Memories[i].Key - 1, outputIndex - 1], deviceConfiguration.Memories[i].Key, outputIndex);
									}
								}
								// Stored after any restore, so a later enable starts from the
								// defaults.
								deviceConfiguration.OutputChannels[outputIndex - 1].IsEnabled = isEnabled;
								responseData.Add(0);
							}
						}
						break;
					case LinkProtocol.Opcode.LEVEL_REQ:
						{
							inputIndex = inData[LinkProtocol.DATA_POSITION];
							outputIndex = inData[LinkProtocol.DATA_POSITION + 1];
							ILevel level = null;
							if (deviceConfiguration == null)
							{
								responseData.Add(255);
								break;
							}
							if (deviceConfiguration.Levels == null)
							{
								responseData.Add(255);
								break;
							}
							// Bounds come from the memory and output counts here, not from the
							// table dimensions that DELAY_REQ uses.
							if (inputIndex > deviceConfiguration.Memories.Length || outputIndex > deviceConfiguration.OutputChannels.Length)
							{
								responseData.Add(2);
								break;
							}
							level = deviceConfiguration.Levels[inputIndex - 1, outputIndex - 1];
							responseData.Add(0);
							// The reply is status 0 and a single level byte.
							responseData.Add(level.Level);
						}
						break;
					case LinkProtocol.Opcode.MIXER_REQ:
						{
							sourceIndex = inData[LinkProtocol.DATA_POSITION];
							ISource source = null;
							if (deviceConfiguration == null)
							{
								responseData.Add(255);
								break;
							}
							if (deviceConfiguration.Device == null || deviceConfiguration.Sources == null)
							{
								responseData.Add(255);
								break;
							}
							if (sourceIndex > deviceConfiguration.Sources.Length)
							{
								responseData.Add(2);
								break;
							}
							source = deviceConfiguration.Sources[sourceIndex - 1];
							responseData.Add(0);
							// The counts come first so the reader can size the output-major block
							// that follows.
							responseData.Add((byte)source.InputChannels.Length);
							responseData.Add((byte)deviceConfiguration.OutputChannels.Length);
							// Sends go out output-major: every input for output 1, then every
							// input for output 2. With 2 inputs and 3 outputs that is 6 bytes, and
							// a send of -10 goes out as 0xF6.
							for (int o = 0; o < deviceConfiguration.OutputChannels.Length; o++)
							{
								for (int i = 0; i < source.InputChannels.Length; i++)
								{
									responseData.Add((byte)deviceConfiguration.Mixers[sourceIndex - 1, o].Sends[i]);
								}
							}
						}
						break;
					case LinkProtocol.Opcode.SOURCE_REQ:
						{
							sourceIndex = inData[LinkProtocol.DATA_POSITION];
							ISource source = null;
							if (deviceConfiguration == null)
							{
								responseData.Add(255);
								break;
							}
							if (deviceConfiguration.Sources == null)
							{
								responseData.Add(255);
								break;
							}
							if (sourceIndex > deviceConfiguration.Sources.Length)
							{
								responseData.Add(2);
								break;
							}
							source = deviceConfiguration.Sources[sourceIndex - 1];
							responseData.Add(0);
							responseData.Add(source.TagLength);
							responseData.AddRange(Encoding.Unicode.GetBytes(source.Tag));
							for (int i = 0; i < (source.TagLength - source.Tag.Length); i++)
							{
								responseData.Add(0);
								responseData.Add(0);
							}
							// The enabled flag and the input count follow the padded tag.
							responseData.Add(source.IsEnabled);
							responseData.Add((byte)source.InputChannels.Length);
						}
						break;
					case LinkProtocol.Opcode.SOURCE_ISENABLED_ACKCMD:
						{							
							sourceIndex = inData[LinkProtocol.DATA_POSITION];
							byte isEnabled = inData[LinkProtocol.DATA_POSITION + 1];
							if (deviceConfiguration == null)
							{
								responseData.Add(255);
							}
							else if (deviceConfiguration.Sources == null)
							{
								responseData.Add(255);
							}
							else if (sourceIndex > deviceConfiguration.Sources.Length)
							{
								responseData.Add(2);
							}
							else if (deviceConfiguration.Sources[sourceIndex - 1].IsEnabled == 255 && isEnabled == 0)
							{
								// A source stored with IsEnabled 255 cannot be disabled: a request
								// for 0 answers 2 and the flag is kept.
								responseData.Add(2);
							}
							else
							{
								// Disabling an enabled source outside a sync restores its settings
								// and its mixer row against every output.
								if (!isSynchronizating && deviceConfiguration.Sources[sourceIndex - 1].IsEnabled == 1 && isEnabled == 0)
								{
									// SetSource restores the source from the defaults before the
									// mixer row is reset and the new flag stored.
									deviceConfiguration.SetSource(defaultDeviceConfiguration.Sources[sourceIndex - 1], sourceIndex);
									for (int o = 0; o < deviceConfiguration.OutputChannels.Length; o++)
									{
										// Here the output's Key is passed as its number, where the
										// output-enable case passes the 1-based position.
										deviceConfiguration.SetMixer(defaultDeviceConfiguration.Mixers[sourceIndex - 1, o], sourceIndex, deviceConfiguration.OutputChannels[o].Key);
									}
								}
								deviceConfiguration.Sources[sourceIndex - 1].IsEnabled = isEnabled;
								responseData.Add(0);
							}
						}
						break;
					case LinkProtocol.Opcode.GROUP_REQ:
						{
							maximumIndex = inData[LinkProtocol.DATA_POSITION];
							IGroup group = null;
							if (deviceConfiguration == null)
							{
								responseData.Add(255);
								break;
							}
							if (deviceConfiguration.Groups == null)
							{
								responseData.Add(255);
								break;
							}
							if (maximumIndex > deviceConfiguration.Groups.Length)
							{
								responseData.Add(2);
								break;
							}
							group = deviceConfiguration.Groups[maximumIndex - 1];
							responseData.Add(0);
							responseData.Add(group.TagLength);
							responseData.AddRange(Encoding.Unicode.GetBytes(group.Tag));
							for (int i = 0; i < (group.TagLength - group.Tag.Length); i++)
							{
								responseData.Add(0);
								responseData.Add(0);
							}
							// After the tag come the enabled flag, the volume limits, the current
							// volume and the member list.
							responseData.Add(group.IsEnabled);
							responseData.Add(group.MinimumVolume);
							responseData.Add(group.MaximumVolume);
							responseData.Add(group.Volume);
							// A count byte, then each stored ref cast to a byte, in list order.
							responseData.Add((byte)group.GroupOutputChannelRefs.Count);
							for (int i = 0; i < group.GroupOutputChannelRefs.Count; i++)
							{
								responseData.Add((byte)group.GroupOutputChannelRefs[i]);
							}
						}
						break;
					case LinkProtocol.Opcode.GROUP_OUTPUTCHANNELS_ACKCMD:
						{
							// The group number and count are read through index, which then points
							// at the first output number.
							maximumIndex = inData[index++];
							byte length = inData[index++];
							if (deviceConfiguration == null)
							{
								responseData.Add(255);
							}
							else if (deviceConfiguration.Groups == null || deviceConfiguration.OutputChannels == null)
							{
								responseData.Add(255);
							}
							else if (maximumIndex > deviceConfiguration.Groups.Length)
							{
								responseData.Add(2);
							}
							else
							{
								// The first pass collects the partners of bridged masters in the
								// list, and the second pass leaves those partners out. A group
								// therefore only ever names the master of a pair. For example,
								// outputs 1, 2, 3 with 1 bridged to 2 store the keys of 1 and 3.
								List<byte> toAvoidIndex = new List<byte>();
								for (int i = 0; i < length; i++)
								{
									// Output numbers are read at index + i without moving index,
									// since nothing follows them in the payload.
									outputIndex = inData[index + i];
									if ((deviceConfiguration.OutputChannels[outputIndex - 1].BridgeConfiguration != 0) && (deviceConfiguration.OutputChannels[outputIndex - 1].Bridge == 1))
									{
										toAvoidIndex.Add(deviceConfiguration.OutputChannels[outputIndex - 1].BridgeConfiguration);
									}
								}
								// The previous membership is replaced, not merged. An empty list
								// leaves the group with no outputs.
								deviceConfiguration.Groups[maximumIndex - 1].GroupOutputChannelRefs.Clear();
								for (int i = 0; i < length; i++)
								{
									outputIndex = inData[index + i];
									if (!toAvoidIndex.Contains(outputIndex))
									{
										// The stored value is the output's Key, not the number
										// sent, and duplicates in the frame are kept, so listing
										// output 3 twice stores its key twice.
										deviceConfiguration.Groups[maximumIndex - 1].GroupOutputChannelRefs.Add(deviceConfiguration.OutputChannels[outputIndex - 1].Key);
									}
								}
								responseData.Add(0);
							}
						}
						break;
					case LinkProtocol.Opcode.ZONE_REQ:
						{
							outputIndex = inData[LinkProtocol.DATA_POSITION];
							IZone zone = null;
							if (deviceConfiguration == null)
							{
								responseData.Add(255);
								break;
							}
							if (deviceConfiguration.Zones == null)
							{
								responseData.Add(255);
								break;
							}
							if (outputIndex > deviceConfiguration.Zones.Length)
							{
								responseData.Add(2);
								break;
							}
							zone = deviceConfiguration.Zones[outputIndex - 1];
							responseData.Add(0);
							responseData.Add(zone.TagLength);
							responseData.AddRange(Encoding.Unicode.GetBytes(zone.Tag));
							for (int i = 0; i < (zone.TagLength - zone.Tag.Length); i++)
							{
								responseData.Add(0);
								responseData.Add(0);
							}
							// Zones answer with the same layout as groups: tag, enabled flag,
							// limits, volume and member refs.
							responseData.Add(zone.IsEnabled);
							responseData.Add(zone.MinimumVolume);
							responseData.Add(zone.MaximumVolume);
							responseData.Add(zone.Volume);
							responseData.Add((byte)zone.ZoneOutputChannelRefs.Count);
							for (int i = 0; i < zone.ZoneOutputChannelRefs.Count; i++)
							{
								responseData.Add((byte)zone.ZoneOutputChannelRefs[i]);
							}
						}
						break;
					case LinkProtocol.Opcode.ZONE_OUTPUTCHANNELS_ACKCMD:
						{
							// outputIndex holds the 1-based zone number in this case.
							outputIndex = inData[index++];
							byte length = inData[index++];
							if (deviceConfiguration == null)
							{
								responseData.Add(255);
							}
							else if (deviceConfiguration.Zones == null || deviceConfiguration.OutputChannels == null)
							{
								responseData.Add(255);
							}
							else if (outputIndex > deviceConfiguration.Zones.Length)
							{
								responseData.Add(2);
							}
							else
							{
								// Partners are filtered as for groups, but here the partner's key
								// is added straight after its master's, so a zone always holds
								// both halves of a bridged pair. For example, 1, 3 with 1 bridged
								// to 2 stores the keys of 1, 2, 3, whether or not 2 was listed.
								List<byte> toAvoidIndex = new List<byte>();
								for (int i = 0; i < length; i++)
								{
									// sourceIndex holds an output number in this case.
									sourceIndex = inData[index + i];
									if ((deviceConfiguration.OutputChannels[sourceIndex - 1].BridgeConfiguration != 0) && (deviceConfiguration.OutputChannels[sourceIndex - 1].Bridge == 1))
									{
										toAvoidIndex.Add(deviceConfiguration.OutputChannels[sourceIndex - 1].BridgeConfiguration);
									}
								}
								// The refs are cleared only after the first pass, so a frame that
								// throws there leaves the old list intact.
								deviceConfiguration.Zones[outputIndex - 1].ZoneOutputChannelRefs.Clear();
								for (int i = 0; i < length; i++)
								{
									sourceIndex = inData[index + i];
									if (!toAvoidIndex.Contains(sourceIndex))
									{
										deviceConfiguration.Zones[outputIndex - 1].ZoneOutputChannelRefs.Add(deviceConfiguration.OutputChannels[sourceIndex - 1].Key);
										if ((deviceConfiguration.OutputChannels[sourceIndex - 1].BridgeConfiguration != 0) && (deviceConfiguration.OutputChannels[sourceIndex - 1].Bridge == 1))
										{
											// The partner's key is found through
											// BridgeConfiguration as a 1-based number and added
											// right after its master's key.
											deviceConfiguration.Zones[outputIndex - 1].ZoneOutputChannelRefs.Add(deviceConfiguration.OutputChannels[deviceConfiguration.OutputChannels[sourceIndex - 1].BridgeConfiguration - 1].Key);
										}
									}
								}
								responseData.Add(0);
							}
						}
						break;
					case LinkProtocol.Opcode.MEMORY_REQ:
						{
							inputIndex = inData[LinkProtocol.DATA_POSITION];
							IMemory memory = null;
							if (deviceConfiguration == null)
							{
								responseData.Add(255);
								break;
							}
							if (deviceConfiguration.Memories == null)
							{
								responseData.Add(255);
								break;
							}
							if (inputIndex > deviceConfiguration.Memories.Length)
							{
								responseData.Add(2);
								break;
							}
							memory = deviceConfiguration.Memories[inputIndex - 1];							
							// After the tag come the enabled flag, the source refs and the
							// listening points.
							responseData.Add(0);
							responseData.Add(memory.TagLength);
							responseData.AddRange(Encoding.Unicode.GetBytes(memory.Tag));
							for (int i = 0; i < (memory.TagLength - memory.Tag.Length); i++)
							{
								responseData.Add(0);
								responseData.Add(0);
							}
							responseData.Add(memory.IsEnabled);
							// Source refs go out as a count and one byte per ref, in the order
							// MEMORY_SOURCES_ACKCMD stored them.
							responseData.Add((byte)memory.MemorySourceRefs.Count);
							for (int i = 0; i < memory.MemorySourceRefs.Count; i++)
							{
								responseData.Add((byte)memory.MemorySourceRefs[i]);
							}
							// Each listening point goes out as the converter's four bytes, so with
							// 2 zones this part is 1 + 8 bytes.
							responseData.Add((byte)memory.MemoryZoneListeningPoint.Length);
							for (int i = 0; i < memory.MemoryZoneListeningPoint.Length; i++)
							{
								responseData.AddRange(DataModels.EndianBitConverter.GetBytes(memory.MemoryZoneListeningPoint[i]));
							}
						}
						break;
					case LinkProtocol.Opcode.MEMORY_ISENABLED_ACKCMD:
						{
							inputIndex = inData[LinkProtocol.DATA_POSITION];
							byte isEnabled = inData[LinkProtocol.DATA_POSITION + 1];
							if (deviceConfiguration == null)
							{
								responseData.Add(255);
							}
							else if (deviceConfiguration.Memories == null)
							{
								responseData.Add(255);
							}
							else if (inputIndex > deviceConfiguration.Memories.Length)
							{
								responseData.Add(2);
							}
							else
							{
								// Disabling an enabled memory outside a sync restores it from the
								// defaults before the flag is stored.
								if (!isSynchronizating && deviceConfiguration.Memories[inputIndex - 1].IsEnabled == 1 && isEnabled == 0)
								{
									deviceConfiguration.SetMemory(defaultDeviceConfiguration.Memories[inputIndex - 1], inputIndex);
								}
								deviceConfiguration.Memories[inputIndex - 1].IsEnabled = isEnabled;
								responseData.Add(0);
							}
						}
						break;
					case LinkProtocol.Opcode.MEMORY_SOURCES_ACKCMD:
						{
							inputIndex = inData[index++];
							// The memory number and count are read through index, which then
							// points at the first source number.
							byte length = inData[index++];
							if (deviceConfiguration == null)
							{
								responseData.Add(255);
							}
							else if (deviceConfiguration.Memories == null || deviceConfiguration.Sources == null)
							{
								responseData.Add(255);
							}
							else if (inputIndex > deviceConfiguration.Memories.Length)
							{
								responseData.Add(2);
							}
							else
							{
								// Replaces the memory's source list with the keys of the listed
								// 1-based sources, in the order given; duplicates are kept.
								deviceConfiguration.Memories[inputIndex - 1].MemorySourceRefs.Clear();
								for (int i = 0; i < length; i++)
								{
									sourceIndex = inData[index + i];
									// The stored value is the source's Key; source numbers are
									// read at index + i without moving index.
									deviceConfiguration.Memories[inputIndex - 1].MemorySourceRefs.Add(deviceConfiguration.Sources[sourceIndex - 1].Key);
								}
								responseData.Add(0);
							}
						}
						break;
					case LinkProtocol.Opcode.DELAY_REQ:
						{
							inputIndex = inData[LinkProtocol.DATA_POSITION];
							outputIndex = inData[LinkProtocol.DATA_POSITION + 1];
							IDelay delay = null;
							if (deviceConfiguration == null)
							{
								responseData.Add(255);
								break;
							}
							if (deviceConfiguration.Delays == null)
							{
								responseData.Add(255);
								break;
							}
							// Bounds here come from the table's own dimensions rather than from
							// the memory and output counts.
							if (inputIndex > deviceConfiguration.Delays.GetLength(0) || outputIndex > deviceConfiguration.Delays.GetLength(1))
							{
								responseData.Add(2);
								break;
							}
							delay = deviceConfiguration.Delays[inputIndex - 1, outputIndex - 1];
							// Status 0, then twelve bytes: time of flight, delay in samples and
							// correction, four bytes each.
							responseData.Add(0);
							responseData.Add(DataModels.EndianBitConverter.GetBytes(delay.TimeOfFlight)[0]);
							responseData.Add(DataModels.EndianBitConverter.GetBytes(delay.TimeOfFlight)[1]);
							responseData.Add(DataModels.EndianBitConverter.GetBytes(delay.TimeOfFlight)[2]);
							responseData.Add(DataModels.EndianBitConverter.GetBytes(delay.TimeOfFlight)[3]);
							responseData.Add(DataModels.EndianBitConverter.GetBytes(delay.DelayInSamples)[0]);
							responseData.Add(DataModels.EndianBitConverter.GetBytes(delay.DelayInSamples)[1]);
							responseData.Add(DataModels.EndianBitConverter.GetBytes(delay.DelayInSamples)[2]);
							responseData.Add(DataModels.EndianBitConverter.GetBytes(delay.DelayInSamples)[3]);
							responseData.Add(DataModels.EndianBitConverter.GetBytes(delay.DelayCorrection)[0]);
							responseData.Add(DataModels.EndianBitConverter.GetBytes(delay.DelayCorrection)[1]);
							responseData.Add(DataModels.EndianBitConverter.GetBytes(delay.DelayCorrection)[2]);
							responseData.Add(DataModels.EndianBitConverter.GetBytes(delay.DelayCorrection)[3]);
						}
						break;
					case LinkProtocol.Opcode.INPUT_DELAY_REQ:
						{
							sourceIndex = inData[LinkProtocol.DATA_POSITION];
							inputIndex = inData[LinkProtocol.DATA_POSITION + 1];
							IInputDelay inputDelay = null;
							if (deviceConfiguration == null)
							{
								responseData.Add(255);
								break;
							}
							if (deviceConfiguration.InputDelays == null)
							{
								responseData.Add(255);
								break;
							}
							// Out-of-range numbers answer 2 before the lookup.
							if (sourceIndex > deviceConfiguration.Sources.Length || inputIndex > deviceConfiguration.Sources[sourceIndex - 1].InputChannels.Length)
							{
								responseData.Add(2);
								break;
							}
							try
							{
								// The catch turns a failure here into 255. When the list has no
								// delay with this InputChannelRef, Find returns null instead, and
								// the first DelayInSamples read below throws out to Send.
								inputDelay = deviceConfiguration.InputDelays[sourceIndex - 1].Find(x => x.InputChannelRef.Equals(inputIndex));
							}
							catch
							{
								responseData.Add(255);
								break;
							}							
							responseData.Add(0);
							responseData.Add(DataModels.EndianBitConverter.GetBytes(inputDelay.DelayInSamples)[0]);
							responseData.Add(DataModels.EndianBitConverter.GetBytes(inputDelay.DelayInSamples)[1]);
							responseData.Add(DataModels.EndianBitConverter.GetBytes(inputDelay.DelayInSamples)[2]);
							responseData.Add(DataModels.EndianBitConverter.GetBytes(inputDelay.DelayInSamples)[3]);
						}
						break;
					case LinkProtocol.Opcode.CROSSOVER_REQ:
						{
							inputIndex = inData[LinkProtocol.DATA_POSITION];
							outputIndex = inData[LinkProtocol.DATA_POSITION + 1];
							ICrossover crossover = null;
							if (deviceConfiguration == null)
							{
								responseData.Add(255);
								break;
							}
							if (deviceConfiguration.Crossovers == null)
							{
								responseData.Add(255);
								break;
							}
							// Bounds come from the table dimensions, as in DELAY_REQ.
							if (inputIndex > deviceConfiguration.Crossovers.GetLength(0) || outputIndex > deviceConfiguration.Crossovers.GetLength(1))
							{
								responseData.Add(2);
								break;
							}
							crossover = deviceConfiguration.Crossovers[inputIndex - 1, outputIndex - 1];
							// With 2 type masks, 3 name masks and 2 sections in each list, this
							// reply is 103 bytes: 1 status, 3 and 4 for the mask lists, the type
							// and name bytes, 11 fixed-field bytes, and 41 per section list.
							responseData.Add(0);
							responseData.Add((byte)crossover.TypeMaskCollection.Length);
							foreach (byte mask in crossover.TypeMaskCollection)
							{
								responseData.Add(mask);
							}
							responseData.Add(crossover.Type);
							responseData.Add((byte)crossover.NameMaskCollection.Length);
							foreach (byte mask in crossover.NameMaskCollection)
							{
								responseData.Add(mask);
							}
							responseData.Add(crossover.Name);
							responseData.Add(crossover.HighPassOrder);
							responseData.Add(DataModels.EndianBitConverter.GetBytes(crossover.HighPassFrequency)[0]);
							responseData.Add(DataModels.EndianBitConverter.GetBytes(crossover.HighPassFrequency)[1]);
							responseData.Add(DataModels.EndianBitConverter.GetBytes(crossover.HighPassFrequency)[2]);
							responseData.Add(DataModels.EndianBitConverter.GetBytes(crossover.HighPassFrequency)[3]);
							responseData.Add(crossover.LowPassOrder);
							responseData.Add(DataModels.EndianBitConverter.GetBytes(crossover.LowPassFrequency)[0]);
							responseData.Add(DataModels.EndianBitConverter.GetBytes(crossover.LowPassFrequency)[1]);
							responseData.Add(DataModels.EndianBitConverter.GetBytes(crossover.LowPassFrequency)[2]);
							responseData.Add(DataModels.EndianBitConverter.GetBytes(crossover.LowPassFrequency)[3]);
							responseData.Add(crossover.InvertPhase);
							// A0 is not sent, which matches CROSSOVER_CMD setting it to 1.0 on
							// receipt.
							responseData.Add((byte)crossover.HighPassSections.Length);
							for (int i = 0; i < crossover.HighPassSections.Length; i++)
							{
								responseData.Add(DataModels.EndianBitConverter.GetBytes(crossover.HighPassSections[i].B2)[0]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(crossover.HighPassSections[i].B2)[1]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(crossover.HighPassSections[i].B2)[2]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(crossover.HighPassSections[i].B2)[3]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(crossover.HighPassSections[i].B1)[0]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(crossover.HighPassSections[i].B1)[1]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(crossover.HighPassSections[i].B1)[2]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(crossover.HighPassSections[i].B1)[3]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(crossover.HighPassSections[i].B0)[0]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(crossover.HighPassSections[i].B0)[1]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(crossover.HighPassSections[i].B0)[2]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(crossover.HighPassSections[i].B0)[3]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(crossover.HighPassSections[i].A2)[0]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(crossover.HighPassSections[i].A2)[1]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(crossover.HighPassSections[i].A2)[2]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(crossover.HighPassSections[i].A2)[3]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(crossover.HighPassSections[i].A1)[0]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(crossover.HighPassSections[i].A1)[1]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(crossover.HighPassSections[i].A1)[2]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(crossover.HighPassSections[i].A1)[3]);
							}
							responseData.Add((byte)crossover.LowPassSections.Length);
							for (int i = 0; i < crossover.LowPassSections.Length; i++)
							{
								responseData.Add(DataModels.EndianBitConverter.GetBytes(crossover.LowPassSections[i].B2)[0]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(crossover.LowPassSections[i].B2)[1]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(crossover.LowPassSections[i].B2)[2]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(crossover.LowPassSections[i].B2)[3]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(crossover.LowPassSections[i].B1)[0]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(crossover.LowPassSections[i].B1)[1]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(crossover.LowPassSections[i].B1)[2]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(crossover.LowPassSections[i].B1)[3]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(crossover.LowPassSections[i].B0)[0]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(crossover.LowPassSections[i].B0)[1]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(crossover.LowPassSections[i].B0)[2]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(crossover.LowPassSections[i].B0)[3]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(crossover.LowPassSections[i].A2)[0]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(crossover.LowPassSections[i].A2)[1]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(crossover.LowPassSections[i].A2)[2]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(crossover.LowPassSections[i].A2)[3]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(crossover.LowPassSections[i].A1)[0]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(crossover.LowPassSections[i].A1)[1]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(crossover.LowPassSections[i].A1)[2]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(crossover.LowPassSections[i].A1)[3]);
							}
						}
						break;
					case LinkProtocol.Opcode.EQUALIZER_REQ:
						{
							inputIndex = inData[LinkProtocol.DATA_POSITION];
							outputIndex = inData[LinkProtocol.DATA_POSITION + 1];
							IEqualizer equalizer = null;
							if (deviceConfiguration == null)
							{
								responseData.Add(255);
								break;
							}
							if (deviceConfiguration.Equalizers == null)
							{
								responseData.Add(255);
								break;
							}
							if (inputIndex > deviceConfiguration.Equalizers.GetLength(0) || outputIndex > deviceConfiguration.Equalizers.GetLength(1))
							{
								responseData.Add(2);
								break;
							}
							equalizer = deviceConfiguration.Equalizers[inputIndex - 1, outputIndex - 1];
							// Each section goes out as its type masks, type, default gain,
							// frequency and Q, current gain, frequency and Q, and five
							// coefficients, 44 bytes of floats. A section with 4 masks takes 1 + 4
							// + 1 + 44 = 50 bytes.
							responseData.Add(0);
							responseData.Add((byte)equalizer.TypeMaskCollection.Length);
							foreach (byte mask in equalizer.TypeMaskCollection)
							{
								responseData.Add(mask);
							}
							responseData.Add(equalizer.Type);
							// Bypass follows the type, holding what the bypass command last
							// stored.
							responseData.Add(equalizer.Bypass);
							responseData.Add((byte)equalizer.Sections.Length);
							for (int i = 0; i < equalizer.Sections.Length; i++)
							{
								responseData.Add((byte)equalizer.Sections[i].TypeMaskCollection.Length);
								foreach (byte mask in equalizer.Sections[i].TypeMaskCollection)
								{
									responseData.Add(mask);
								}
								responseData.Add(equalizer.Sections[i].Type);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(equalizer.Sections[i].DefaultGain)[0]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(equalizer.Sections[i].DefaultGain)[1]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(equalizer.Sections[i].DefaultGain)[2]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(equalizer.Sections[i].DefaultGain)[3]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(equalizer.Sections[i].DefaultFrequency)[0]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(equalizer.Sections[i].DefaultFrequency)[1]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(equalizer.Sections[i].DefaultFrequency)[2]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(equalizer.Sections[i].DefaultFrequency)[3]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(equalizer.Sections[i].DefaultQ)[0]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(equalizer.Sections[i].DefaultQ)[1]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(equalizer.Sections[i].DefaultQ)[2]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(equalizer.Sections[i].DefaultQ)[3]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(equalizer.Sections[i].Gain)[0]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(equalizer.Sections[i].Gain)[1]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(equalizer.Sections[i].Gain)[2]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(equalizer.Sections[i].Gain)[3]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(equalizer.Sections[i].Frequency)[0]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(equalizer.Sections[i].Frequency)[1]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(equalizer.Sections[i].Frequency)[2]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(equalizer.Sections[i].Frequency)[3]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(equalizer.Sections[i].Q)[0]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(equalizer.Sections[i].Q)[1]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(equalizer.Sections[i].Q)[2]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(equalizer.Sections[i].Q)[3]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(equalizer.Sections[i].B2)[0]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(equalizer.Sections[i].B2)[1]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(equalizer.Sections[i].B2)[2]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(equalizer.Sections[i].B2)[3]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(equalizer.Sections[i].B1)[0]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(equalizer.Sections[i].B1)[1]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(equalizer.Sections[i].B1)[2]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(equalizer.Sections[i].B1)[3]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(equalizer.Sections[i].B0)[0]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(equalizer.Sections[i].B0)[1]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(equalizer.Sections[i].B0)[2]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(equalizer.Sections[i].B0)[3]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(equalizer.Sections[i].A2)[0]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(equalizer.Sections[i].A2)[1]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(equalizer.Sections[i].A2)[2]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(equalizer.Sections[i].A2)[3]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(equalizer.Sections[i].A1)[0]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(equalizer.Sections[i].A1)[1]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(equalizer.Sections[i].A1)[2]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(equalizer.Sections[i].A1)[3]);
							}
						}
						break;
					case LinkProtocol.Opcode.INPUT_EQUALIZER_REQ:
						{
							sourceIndex = inData[LinkProtocol.DATA_POSITION];
							inputIndex = inData[LinkProtocol.DATA_POSITION + 1];
							IInputEqualizer inputEqualizer = null;
							if (deviceConfiguration == null)
							{
								responseData.Add(255);
								break;
							}
							if (deviceConfiguration.InputEqualizers == null)
							{
								responseData.Add(255);
								break;
							}
							// Out-of-range numbers answer 2 before the lookup, as in
							// INPUT_DELAY_REQ.
							if (sourceIndex > deviceConfiguration.Sources.Length || inputIndex > deviceConfiguration.Sources[sourceIndex - 1].InputChannels.Length)
							{
								responseData.Add(2);
								break;
							}
							try
							{
								// As in INPUT_DELAY_REQ, a missing match yields null here, and the
								// first access below throws out to Send.
								inputEqualizer = deviceConfiguration.InputEqualizers[sourceIndex - 1].Find(x => x.InputChannelRef.Equals(inputIndex));
							}
							catch
							{
								responseData.Add(255);
								break;
							}							
							responseData.Add(0);
							// The layout matches EQUALIZER_REQ field for field.
							responseData.Add((byte)inputEqualizer.TypeMaskCollection.Length);
							foreach (byte mask in inputEqualizer.TypeMaskCollection)
							{
								responseData.Add(mask);
							}
							responseData.Add(inputEqualizer.Type);
							responseData.Add(inputEqualizer.Bypass);
							responseData.Add((byte)inputEqualizer.Sections.Length);
							for (int i = 0; i < inputEqualizer.Sections.Length; i++)
							{
								responseData.Add((byte)inputEqualizer.Sections[i].TypeMaskCollection.Length);
								foreach (byte mask in inputEqualizer.Sections[i].TypeMaskCollection)
								{
									responseData.Add(mask);
								}
								responseData.Add(inputEqualizer.Sections[i].Type);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(inputEqualizer.Sections[i].DefaultGain)[0]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(inputEqualizer.Sections[i].DefaultGain)[1]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(inputEqualizer.Sections[i].DefaultGain)[2]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(inputEqualizer.Sections[i].DefaultGain)[3]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(inputEqualizer.Sections[i].DefaultFrequency)[0]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(inputEqualizer.Sections[i].DefaultFrequency)[1]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(inputEqualizer.Sections[i].DefaultFrequency)[2]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(inputEqualizer.Sections[i].DefaultFrequency)[3]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(inputEqualizer.Sections[i].DefaultQ)[0]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(inputEqualizer.Sections[i].DefaultQ)[1]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(inputEqualizer.Sections[i].DefaultQ)[2]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(inputEqualizer.Sections[i].DefaultQ)[3]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(inputEqualizer.Sections[i].Gain)[0]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(inputEqualizer.Sections[i].Gain)[1]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(inputEqualizer.Sections[i].Gain)[2]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(inputEqualizer.Sections[i].Gain)[3]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(inputEqualizer.Sections[i].Frequency)[0]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(inputEqualizer.Sections[i].Frequency)[1]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(inputEqualizer.Sections[i].Frequency)[2]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(inputEqualizer.Sections[i].Frequency)[3]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(inputEqualizer.Sections[i].Q)[0]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(inputEqualizer.Sections[i].Q)[1]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(inputEqualizer.Sections[i].Q)[2]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(inputEqualizer.Sections[i].Q)[3]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(inputEqualizer.Sections[i].B2)[0]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(inputEqualizer.Sections[i].B2)[1]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(inputEqualizer.Sections[i].B2)[2]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(inputEqualizer.Sections[i].B2)[3]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(inputEqualizer.Sections[i].B1)[0]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(inputEqualizer.Sections[i].B1)[1]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(inputEqualizer.Sections[i].B1)[2]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(inputEqualizer.Sections[i].B1)[3]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(inputEqualizer.Sections[i].B0)[0]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(inputEqualizer.Sections[i].B0)[1]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(inputEqualizer.Sections[i].B0)[2]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(inputEqualizer.Sections[i].B0)[3]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(inputEqualizer.Sections[i].A2)[0]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(inputEqualizer.Sections[i].A2)[1]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(inputEqualizer.Sections[i].A2)[2]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(inputEqualizer.Sections[i].A2)[3]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(inputEqualizer.Sections[i].A1)[0]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(inputEqualizer.Sections[i].A1)[1]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(inputEqualizer.Sections[i].A1)[2]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(inputEqualizer.Sections[i].A1)[3]);
							}
						}
						break;
					case LinkProtocol.Opcode.USER_TUNING_REQ:
						{
							IUserTuning userTuning = null;
							if (deviceConfiguration == null)
							{
								responseData.Add(255);
								break;
							}
							if (deviceConfiguration.UserTuning == null)
							{
								responseData.Add(255);
								break;
							}
							userTuning = deviceConfiguration.UserTuning;
							responseData.Add(0);							
							// Unlike the equalizer replies, the padded tag comes first, and
							// IsEnabled follows Bypass before the sections.
							responseData.Add(userTuning.TagLength);
							responseData.AddRange(Encoding.Unicode.GetBytes(userTuning.Tag));
							for (int i = 0; i < (userTuning.TagLength - userTuning.Tag.Length); i++)
							{
								responseData.Add(0);
								responseData.Add(0);
							}
							responseData.Add((byte)userTuning.TypeMaskCollection.Length);
							foreach (byte mask in userTuning.TypeMaskCollection)
							{
								responseData.Add(mask);
							}
							responseData.Add(userTuning.Type);
							responseData.Add(userTuning.Bypass);
							responseData.Add(userTuning.IsEnabled);
							// Sections use the same 44-byte float layout as EQUALIZER_REQ.
							responseData.Add((byte)userTuning.Sections.Length);
							for (int i = 0; i < userTuning.Sections.Length; i++)
							{								
								responseData.Add((byte)userTuning.Sections[i].TypeMaskCollection.Length);
								foreach (byte mask in userTuning.Sections[i].TypeMaskCollection)
								{
									responseData.Add(mask);
								}
								responseData.Add(userTuning.Sections[i].Type);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(userTuning.Sections[i].DefaultGain)[0]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(userTuning.Sections[i].DefaultGain)[1]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(userTuning.Sections[i].DefaultGain)[2]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(userTuning.Sections[i].DefaultGain)[3]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(userTuning.Sections[i].DefaultFrequency)[0]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(userTuning.Sections[i].DefaultFrequency)[1]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(userTuning.Sections[i].DefaultFrequency)[2]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(userTuning.Sections[i].DefaultFrequency)[3]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(userTuning.Sections[i].DefaultQ)[0]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(userTuning.Sections[i].DefaultQ)[1]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(userTuning.Sections[i].DefaultQ)[2]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(userTuning.Sections[i].DefaultQ)[3]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(userTuning.Sections[i].Gain)[0]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(userTuning.Sections[i].Gain)[1]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(userTuning.Sections[i].Gain)[2]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(userTuning.Sections[i].Gain)[3]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(userTuning.Sections[i].Frequency)[0]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(userTuning.Sections[i].Frequency)[1]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(userTuning.Sections[i].Frequency)[2]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(userTuning.Sections[i].Frequency)[3]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(userTuning.Sections[i].Q)[0]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(userTuning.Sections[i].Q)[1]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(userTuning.Sections[i].Q)[2]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(userTuning.Sections[i].Q)[3]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(userTuning.Sections[i].B2)[0]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(userTuning.Sections[i].B2)[1]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(userTuning.Sections[i].B2)[2]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(userTuning.Sections[i].B2)[3]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(userTuning.Sections[i].B1)[0]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(userTuning.Sections[i].B1)[1]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(userTuning.Sections[i].B1)[2]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(userTuning.Sections[i].B1)[3]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(userTuning.Sections[i].B0)[0]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(userTuning.Sections[i].B0)[1]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(userTuning.Sections[i].B0)[2]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(userTuning.Sections[i].B0)[3]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(userTuning.Sections[i].A2)[0]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(userTuning.Sections[i].A2)[1]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(userTuning.Sections[i].A2)[2]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(userTuning.Sections[i].A2)[3]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(userTuning.Sections[i].A1)[0]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(userTuning.Sections[i].A1)[1]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(userTuning.Sections[i].A1)[2]);
								responseData.Add(DataModels.EndianBitConverter.GetBytes(userTuning.Sections[i].A1)[3]);
							}
						}
						break;
					case LinkProtocol.Opcode.USER_TUNING_ISENABLED_ACKCMD:
						{
							// Only the new flag is read; there is no number, since there is a
							// single user tuning.
							byte isEnabled = inData[LinkProtocol.DATA_POSITION];
							if (deviceConfiguration == null)
							{
								responseData.Add(255);
							}
							else if (deviceConfiguration.UserTuning == null)
							{
								responseData.Add(255);
							}
							else
							{
								// Disabling enabled user tuning outside a sync restores it from
								// the defaults before the flag is stored.
								if (!isSynchronizating && deviceConfiguration.UserTuning.IsEnabled == 1 && isEnabled == 0)
								{
									deviceConfiguration.SetUserTuning(defaultDeviceConfiguration.UserTuning);
								}
								deviceConfiguration.UserTuning.IsEnabled = isEnabled;
								responseData.Add(0);
							}
						}
						break;
					case LinkProtocol.Opcode.TRIGGER_REQ:
						if (deviceConfiguration == null)
						{
							responseData.Add(255);
							break;
						}
						if (deviceConfiguration.Triggers == null)
						{
							responseData.Add(255);
							break;
						}
						// An empty trigger list answers 255, just as a null one does.
						if ((deviceConfiguration.Triggers.Length) == 0)
						{
							responseData.Add(255);
							break;
						}
						responseData.Add(0);
						// The count is followed by each trigger's Key in array order;
						// TRIGGER_GET_REQ takes one of these keys.
						responseData.Add((byte)deviceConfiguration.Triggers.Length);
						for (int i = 0; i < deviceConfiguration.Triggers.Length; i++)
						{
							responseData.Add(deviceConfiguration.Triggers[i].Key);
						}
						break;
					case LinkProtocol.Opcode.TRIGGER_GET_REQ:
						{
							byte triggerId = inData[LinkProtocol.DATA_POSITION];
							index++;
							if (deviceConfiguration == null)
							{
								responseData.Add(255);
								break;
							}
							if (deviceConfiguration.Triggers == null)
							{
								responseData.Add(255);
								break;
							}
							try
							{
								// Unlike the set cases, no range test follows this lookup, so a
								// key with no match indexes position 255 and the exception reaches
								// Send or SendAndReceive.
								maximumIndex = (byte)Array.FindIndex(deviceConfiguration.Triggers, x => x.Key == triggerId);
							}
							catch
							{
								responseData.Add(2);
								break;
							}
							// The reply is 0, then a two-byte length fixed at 0, then a kind byte
							// (1 for CTriggerGpHiIn, 2 for CTriggerGpLoIn, 0 for other triggers).
							// After that come the enabled flag, the action list, the chosen
							// action, the parameters, the release time high byte first, and the
							// pin label in UTF-16 padded to PinLabelLength.
							if (deviceConfiguration.Triggers[maximumIndex] is CTriggerGpHiIn)
							{
								responseData.Add(0);
								ushort triggerLength = 0;
								// The length field is written high byte first by shifting, not
								// through the converter.
								responseData.Add((byte)(triggerLength >> 8));
								responseData.Add((byte)(triggerLength & 0xFF));

								// The kind byte 1 marks a CTriggerGpHiIn.
								responseData.Add(1);
								responseData.Add(((CTriggerGpHiIn)deviceConfiguration.Triggers[maximumIndex]).IsEnabled);
								responseData.Add((byte)((CTriggerGpHiIn)deviceConfiguration.Triggers[maximumIndex]).ActionCollection.Length);
								responseData.AddRange(((CTriggerGpHiIn)deviceConfiguration.Triggers[maximumIndex]).ActionCollection);
								responseData.Add(((CTriggerGpHiIn)deviceConfiguration.Triggers[maximumIndex]).Action);
								responseData.Add((byte)((CTriggerGpHiIn)deviceConfiguration.Triggers[maximumIndex]).ActionParameter.Length);
								responseData.AddRange(((CTriggerGpHiIn)deviceConfiguration.Triggers[maximumIndex]).ActionParameter);
								// The release time goes out high byte first, the order
								// TRIGGER_SET_CMD reads it in, so 500 ms is sent as 0x01 0xF4.
								responseData.Add((byte)(((CTriggerGpHiIn)deviceConfiguration.Triggers[maximumIndex]).ReleaseTimeInMs >> 8));
								responseData.Add((byte)(((CTriggerGpHiIn)deviceConfiguration.Triggers[maximumIndex]).ReleaseTimeInMs & 0xFF));
								byte labelLength = ((CTriggerGpHiIn)deviceConfiguration.Triggers[maximumIndex]).PinLabelLength;
								string label = ((CTriggerGpHiIn)deviceConfiguration.Triggers[maximumIndex]).PinLabel;
								// The label length in characters precedes the UTF-16 label, which
								// is padded with zero pairs like the tags.
								responseData.Add(labelLength);
								responseData.AddRange(Encoding.Unicode.GetBytes(label));
								for (int i = 0; i < (labelLength - label.Length); i++)
								{
									responseData.Add(0);
									responseData.Add(0);
								}
							}
							else if (deviceConfiguration.Triggers[maximumIndex] is CTriggerGpLoIn)
							{
								responseData.Add(0);
								ushort triggerLength = 0;
								responseData.Add((byte)(triggerLength >> 8));
								responseData.Add((byte)(triggerLength & 0xFF));

								// The kind byte 2 marks a CTriggerGpLoIn; the rest of the layout
								// matches the branch above.
								responseData.Add(2);
								responseData.Add(((CTriggerGpLoIn)deviceConfiguration.Triggers[maximumIndex]).IsEnabled);
								responseData.Add((byte)((CTriggerGpLoIn)deviceConfiguration.Triggers[maximumIndex]).ActionCollection.Length);
								responseData.AddRange(((CTriggerGpLoIn)deviceConfiguration.Triggers[maximumIndex]).ActionCollection);
								responseData.Add(((CTriggerGpLoIn)deviceConfiguration.Triggers[maximumIndex]).Action);
								responseData.Add((byte)((CTriggerGpLoIn)deviceConfiguration.Triggers[maximumIndex]).ActionParameter.Length);
								responseData.AddRange(((CTriggerGpLoIn)deviceConfiguration.Triggers[maximumIndex]).ActionParameter);
								responseData.Add((byte)(((CTriggerGpLoIn)deviceConfiguration.Triggers[maximumIndex]).ReleaseTimeInMs >> 8));
								responseData.Add((byte)(((CTriggerGpLoIn)deviceConfiguration.Triggers[maximumIndex]).ReleaseTimeInMs & 0xFF));
								byte labelLength = ((CTriggerGpLoIn)deviceConfiguration.Triggers[maximumIndex]).PinLabelLength;
								string label = ((CTriggerGpLoIn)deviceConfiguration.Triggers[maximumIndex]).PinLabel;
								responseData.Add(labelLength);
								responseData.AddRange(Encoding.Unicode.GetBytes(label));
								for (int i = 0; i < (labelLength - label.Length); i++)
								{
									responseData.Add(0);
									responseData.Add(0);
								}
							}
							else if (deviceConfiguration.Triggers[maximumIndex] != null)
							{
								// Other triggers answer with the same layout, every list empty and
								// every value zero, so one reader fits all kinds.
								responseData.Add(0);
								ushort triggerLength = 0;
								responseData.Add((byte)(triggerLength >> 8));
								responseData.Add((byte)(triggerLength & 0xFF));

								// Kind 0, then the entry's own enabled flag; every later count and
								// value is zero.
								responseData.Add(0);
								responseData.Add(deviceConfiguration.Triggers[maximumIndex].IsEnabled);
								responseData.Add(0);
								responseData.AddRange(new byte[0]);
								responseData.Add(0);
								responseData.Add(0);
								responseData.AddRange(new byte[0]);
								responseData.Add(0);
								responseData.Add(0);
								responseData.Add(0);
								responseData.AddRange(new byte[0]);
							}
						}
						// A null trigger entry matches no branch, so this case adds nothing and
						// the frame gets no reply.
						break;
					case LinkProtocol.Opcode.TRIGGER_ISENABLED_ACKCMD:
						{
							byte triggerId = inData[LinkProtocol.DATA_POSITION];
							// Both bytes are read at fixed offsets from DATA_POSITION.
							byte triggerStatus = inData[LinkProtocol.DATA_POSITION + 1];
							if (deviceConfiguration == null)
							{
								responseData.Add(255);
								break;
							}
							if (deviceConfiguration.Triggers == null)
							{
								responseData.Add(255);
								break;
							}
							try
							{
								maximumIndex = (byte)Array.FindIndex(deviceConfiguration.Triggers, x => x.Key == triggerId);
							}
							catch
							{
								responseData.Add(2);
								break;
							}
							if (maximumIndex > deviceConfiguration.Triggers.Length)
							{
								responseData.Add(2);
								break;
							}
							// The status byte is stored as sent; any value is accepted.
							deviceConfiguration.Triggers[maximumIndex].IsEnabled = triggerStatus;
							responseData.Add(0);
						}
						break;
					case LinkProtocol.Opcode.FEATURE_REQ:
						if (deviceConfiguration == null)
						{
							responseData.Add(255);
							break;
						}
						if (deviceConfiguration.Features == null)
						{
							responseData.Add(255);
							break;
						}
						// An empty feature list answers 255, just as a null one does.
						if ((deviceConfiguration.Features.Length) == 0)
						{
							responseData.Add(255);
							break;
						}
						responseData.Add(0);
						// The count is followed by each feature's Key; FEATURE_GET_REQ and
						// FEATURE_SET_CMD take one of these.
						responseData.Add((byte)deviceConfiguration.Features.Length);
						for (int i = 0; i < deviceConfiguration.Features.Length; i++)
						{
							responseData.Add(deviceConfiguration.Features[i].Key);
						}
						break;
					case LinkProtocol.Opcode.FEATURE_GET_REQ:
						{
							byte featureId = inData[LinkProtocol.DATA_POSITION];
							index++;
							if (deviceConfiguration == null)
							{
								responseData.Add(255);
								break;
							}
							if (deviceConfiguration.Features == null)
							{
								responseData.Add(255);
								break;
							}
							try
							{
								maximumIndex = (byte)Array.FindIndex(deviceConfiguration.Features, x => x.Key == featureId);
							}
							catch
							{
								responseData.Add(2);
								break;
							}
							ushort featureLength;
							// The branch follows the id from the frame and casts the found entry
							// to the class that id expects; no try covers these casts, so a failed
							// one reaches Send.
							switch (featureId)
							{
								case 1:									
									CFeatureOnOffDelay featureOnOffDelay = (CFeatureOnOffDelay)deviceConfiguration.Features[maximumIndex];
									// The reply is status 0, a two-byte length high byte first,
									// then the key and the turn-on and turn-off delays.
									responseData.Add(0);
									featureLength = 4;
									responseData.Add((byte)(featureLength >> 8));
									responseData.Add((byte)(featureLength & 0xFF));
									responseData.Add(featureOnOffDelay.Key);
									responseData.Add(featureOnOffDelay.TurnOnDelay);
									responseData.Add(featureOnOffDelay.TurnOffDelay);
									break;
								case 2:
									CFeatureVolatileDefault featureVolatileDefault = (CFeatureVolatileDefault)deviceConfiguration.Features[maximumIndex];
									responseData.Add(0);
									// The length counts the key and three values, each list's
									// count byte plus two bytes per entry, and the flag. For
									// example, 3 groups and 2 zones give 4 + 7 + 5 + 1 = 17.
									featureLength = (ushort)((4) + (1 + (featureVolatileDefault.GroupsVolume.Length * 2)) + (1 + (featureVolatileDefault.ZonesVolume.Length * 2)) + 1);
									responseData.Add((byte)(featureLength >> 8));
									responseData.Add((byte)(featureLength & 0xFF));
									responseData.Add(featureVolatileDefault.Key);
									responseData.Add(featureVolatileDefault.MainVolume);
									responseData.Add(featureVolatileDefault.CurrentSource);
									responseData.Add(featureVolatileDefault.CurrentMemory);
									if (deviceConfiguration.Groups != null)
									{
										// Pairs are sent only when the feature's volume list has
										// one entry per configured group; otherwise the count byte
										// is 0.
										if (deviceConfiguration.Groups.Length == featureVolatileDefault.GroupsVolume.Length)
										{
											responseData.Add((byte)featureVolatileDefault.GroupsVolume.Length);
											for (int i = 0; i < featureVolatileDefault.GroupsVolume.Length; i++)
											{
												// Each pair uses the configured group's Key at the
												// same position, so GroupsVolume is read in step
												// with Groups.
												responseData.Add(deviceConfiguration.Groups[i].Key);
												responseData.Add(featureVolatileDefault.GroupsVolume[i]);
											}
										}
										else
										{
											responseData.Add(0);
										}
									}
									else
									{
										responseData.Add(0);
									}
									if (deviceConfiguration.Zones != null)
									{
										if (deviceConfiguration.Zones.Length == featureVolatileDefault.ZonesVolume.Length)
										{
											responseData.Add((byte)featureVolatileDefault.ZonesVolume.Length);
											for (int i = 0; i < featureVolatileDefault.ZonesVolume.Length; i++)
											{
												responseData.Add(deviceConfiguration.Zones[i].Key);
												responseData.Add(featureVolatileDefault.ZonesVolume[i]);
											}
										}
										else
										{
											responseData.Add(0);
										}
									}
									else
									{
										responseData.Add(0);
									}
									// The user tuning flag closes the block, as in
									// FEATURE_SET_CMD.
									responseData.Add(featureVolatileDefault.UserTuningEnable);
									break;
								case 161:
									CFeatureAdsMaestroAr featureAdsMaestroAr = (CFeatureAdsMaestroAr)deviceConfiguration.Features[maximumIndex];
									responseData.Add(0);
									featureLength = 2;
									responseData.Add((byte)(featureLength >> 8));
									responseData.Add((byte)(featureLength & 0xFF));
									responseData.Add(featureAdsMaestroAr.Key);
									responseData.Add(featureAdsMaestroAr.Enabled);
									responseData.Add(featureAdsMaestroAr.HardwareVersionMajor);
									responseData.Add(featureAdsMaestroAr.HardwareVersionMinor);
									responseData.Add(featureAdsMaestroAr.FirmwareVersionMajor);
									responseData.Add(featureAdsMaestroAr.FirmwareVersionMinor);
									// Each element is cast to byte and no count precedes either
									// array, so the reader has to know both sizes.
									responseData.AddRange(Array.ConvertAll(featureAdsMaestroAr.SerialNumber, x => (byte)x));
									responseData.AddRange(Array.ConvertAll(featureAdsMaestroAr.SoftwareName, x => (byte)x));
									break;
								case 129:
									CFeatureVOCALlite featureVOCALlite = (CFeatureVOCALlite)deviceConfiguration.Features[maximumIndex];
									responseData.Add(0);
									featureLength = 4;
									responseData.Add((byte)(featureLength >> 8));
									responseData.Add((byte)(featureLength & 0xFF));
									responseData.Add(featureVOCALlite.Key);
									responseData.Add(featureVOCALlite.IsEnabled);
									// The key, enabled flag and channel id are followed by one
									// zero byte.
									responseData.Add(featureVOCALlite.ChannelId);
									responseData.Add(0);
									break;
								default:
									// Any other id answers 255, whether or not a feature with that
									// key exists.
									responseData.Add(255);
									break;
							}
						}
						break;
					case LinkProtocol.Opcode.FEATURE_SET_FIELD_ACKCMD:
						{
							byte featureId = inData[index++];
							// The field offset is read high byte first, so 0x00 0x01 gives 1.
							ushort fieldOffset = (ushort)((inData[index] << 8) + inData[index + 1]);
							index += 2;
							ushort fieldLength = (ushort)((inData[index] << 8) + inData[index + 1]);
							index += 2;
							if (deviceConfiguration == null)
							{
								responseData.Add(255);
								break;
							}
							if (deviceConfiguration.Features == null)
							{
								responseData.Add(255);
								break;
							}
							try
							{
								maximumIndex = (byte)Array.FindIndex(deviceConfiguration.Features, x => x.Key == featureId);
							}
							catch
							{
								responseData.Add(2);
								break;
							}
							if (maximumIndex > deviceConfiguration.Features.Length)
							{
								responseData.Add(2);
								break;
							}
							try
							{
								// The as cast yields null for any other feature class, so the loop
								// does not run but the reply is still 0.
								CFeatureVOCALlite featureVOCALlite = deviceConfiguration.Features[maximumIndex] as CFeatureVOCALlite;
								for (int i = 0; i < fieldLength && featureVOCALlite != null; i++)
								{
									// Byte i of the field data lands at position offset + i: 0 is
									// the enabled flag and 1 the channel id, and other positions
									// are ignored. For example, offset 1 with length 1 sets only
									// ChannelId.
									if (fieldOffset + i == 0) featureVOCALlite.IsEnabled = inData[index + i];
									else if (fieldOffset + i == 1) featureVOCALlite.ChannelId = inData[index + i];
								}
								responseData.Add(0);
							}
							catch
							{
								responseData.Add(2);
								break;
							}
						}
						break;
					case LinkProtocol.Opcode.WIZARD_REQ:
						if (deviceConfiguration == null)
						{
							responseData.Add(255);
							break;
						}
						if (deviceConfiguration.Wizards == null)
						{
							responseData.Add(255);
							break;
						}
						// An empty wizard list answers 255, just as a null one does.
						if (deviceConfiguration.Wizards.Length == 0)
						{
							responseData.Add(255);
							break;
						}
						responseData.Add(0);
						responseData.Add((byte)deviceConfiguration.Wizards.Length);
						for (int i = 0; i < deviceConfiguration.Wizards.Length; i++)
						{
							// Each wizard contributes its Id, in array order.
							responseData.Add(deviceConfiguration.Wizards[i].Id);
						}
						break;
					case LinkProtocol.Opcode.GENERATOR_REQ:
						generatorIndex = inData[LinkProtocol.DATA_POSITION];
						if (audioDeviceConfiguration == null)
						{
							responseData.Add(255);
							break;
						}
						if (audioDeviceConfiguration.Generators == null)
						{
							responseData.Add(255);
							break;
						}
						// Generator numbers are 1-based, and only the upper bound is tested.
						if (generatorIndex > audioDeviceConfiguration.Generators.Length)
						{
							responseData.Add(2);
							break;
						}
						// Status 0 alone; no generator data follows.
						responseData.Add(0);
						break;
					case LinkProtocol.Opcode.GENERATOR_GET_REQ:
						{
							generatorIndex = inData[LinkProtocol.DATA_POSITION];
							index++;
							if (audioDeviceConfiguration == null)
							{
								responseData.Add(255);
								break;
							}
							if (audioDeviceConfiguration.Generators == null)
							{
								responseData.Add(255);
								break;
							}
							if (generatorIndex > audioDeviceConfiguration.Generators.Length)
							{
								responseData.Add(2);
								break;
							}
						}
						// When every check passes nothing is added, so no reply frame is built.
						break;
					case LinkProtocol.Opcode.GENERATOR_ISENABLED_ACKCMD:
						{
							generatorIndex = inData[LinkProtocol.DATA_POSITION];
							byte isEnabled = inData[LinkProtocol.DATA_POSITION + 1];
							if (audioDeviceConfiguration == null)
							{
								responseData.Add(255);
							}
							else if (audioDeviceConfiguration.Generators == null)
							{
								responseData.Add(255);
							}
							else if (generatorIndex > audioDeviceConfiguration.Generators.Length)
							{
								responseData.Add(2);
							}
							else
							{
								// The enabled byte is stored as sent at the 1-based position.
								audioDeviceConfiguration.Generators[generatorIndex - 1].IsEnabled = isEnabled;
								responseData.Add(0);
							}
						}
						break;					
					case LinkProtocol.Opcode.AUDIODEVICE_REQ:
						if (audioDeviceConfiguration == null)
						{
							responseData.Add(255);
						}
						else if (audioDeviceConfiguration.AudioDevice == null)
						{
							responseData.Add(255);
						}						
						// A configuration that has an AudioDevice adds nothing here, so the frame
						// gets no reply.
						break;
					case LinkProtocol.Opcode.AUDIODEVICE_MONITOR_REQ:
						if (audioDeviceConfiguration == null)
						{
							responseData.Add(255);
						}
						else if (audioDeviceConfiguration.AudioDeviceMonitor == null)
						{
							responseData.Add(255);
						}
						// Likewise for the monitor requests: when a monitor is present nothing is
						// added and no reply is sent.
						break;
					case LinkProtocol.Opcode.AUDIODEVICE_MONITOR_PROBE_REQ:
						if (audioDeviceConfiguration == null)
						{
							responseData.Add(255);
						}
						else if (audioDeviceConfiguration.AudioDeviceMonitor == null)
						{
							responseData.Add(255);
						}
						break;
					default:
						// An opcode with no case still gets a framed reply with status 255, which
						// sets it apart from a plain command that stays silent.
						responseData.Add(255);
						break;
				}
				// A reply frame is built only when the case put bytes into responseData. Every
				// other frame gets no reply and the method returns null. Plain _CMD opcodes rely
				// on this to stay silent.
				if (responseData.Count > 0)
				{
					List<byte> outDataList = new List<byte>();
					// The high opcode byte is echoed unchanged.
					outDataList.Add(inData[LinkProtocol.OPCODE_POSITION]);
					// The reply opcode is the request opcode with its low byte increased by one.
					// For example, 0x12 0x34 is answered with 0x12 0x35. The byte cast drops any
					// carry, so a low byte of 0xFF becomes 0x00 and the high byte stays as it was.
					outDataList.Add((byte)(inData[LinkProtocol.OPCODE_POSITION + 1] + 1));
					// Length counts only the payload. The opcode bytes, the two length bytes and
					// the trailing checksum are not included.
					ushort length = (ushort)(responseData.Count);
					// Length and checksum are written as byte 1 then byte 0 of the converter's
					// output. Float and ushort fields in the payloads below are copied starting at
					// byte 0.
					outDataList.Add(DataModels.EndianBitConverter.GetBytes(length)[1]);
					outDataList.Add(DataModels.EndianBitConverter.GetBytes(length)[0]);
					// The payload follows the header unchanged.
					outDataList.AddRange(responseData);
					// The checksum is the sum of every opcode, length and payload byte, kept
					// modulo 65536 by the ushort cast. For example, 300 bytes of 0xFF sum to
					// 76500, which is stored as 10964. The checksum bytes themselves are never
					// part of the sum.
					ushort checksum = 0;
					for (int i = 0; i < outDataList.Count; i++)
					{
						checksum = (ushort)(checksum + outDataList[i]);
					}
					outDataList.Add(DataModels.EndianBitConverter.GetBytes(checksum)[1]);
					outDataList.Add(DataModels.EndianBitConverter.GetBytes(checksum)[0]);
					outData = outDataList.ToArray();
				}
			}
			// Null when the integrity check fails or the case added nothing; otherwise the
			// complete reply frame.
			return outData;
		}
	}
}
