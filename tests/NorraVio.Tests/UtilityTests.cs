/*
 * xUnit tests that pin down the behaviour of the NorraVio.Utility helpers: assembly attribute
 * reading, Bluetooth address parsing and ordering, device identifiers, discovery records, serial
 * and device-type parsing, and the fire-and-forget event helper. Each test builds its own values,
 * so the tests share no state and can run in any order. The device-type verification tests build a
 * raw record in memory and pass its pinned address to native-style verification code.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using NorraVio.Utility;
using Xunit;

namespace NorraVio.Tests
{
    public class UtilityTests
    {
        [Fact]
        public void AssemblyDetailReadsTheAssemblyAttributesIntoItsHeader()
        {
            var assembly = typeof(UtilityTests).Assembly;
            // The test assembly's own attributes are the input, so the expected strings below
            // depend on this project's assembly metadata.
            var detail = new AssemblyDetail(assembly);

            Assert.Equal("NorraVio.Tests", detail.ShortName);
            Assert.Equal(assembly.GetName().Version.ToString(), detail.Version);
            Assert.Equal(
                "Copyright NorraVio" + Environment.NewLine +
                "NorraVio.Tests - Version " + detail.Version + Environment.NewLine +
                "  NorraVio tests" + Environment.NewLine,
                detail.Header);
            // A null assembly gives an empty description instead of throwing.
            Assert.Equal(string.Empty, new AssemblyDetail(null).Description);
        }

        [Fact]
        public void BluetoothAddressComesFromTextBytesAndTheLongFormAlike()
        {
            var fromText = new BluetoothAddress("001A7DDA7113");
            var fromBytes = new BluetoothAddress(new byte[] { 0x00, 0x1A, 0x7D, 0xDA, 0x71, 0x13 });
            // The long form is the "BTH#Dev_" prefix, the twelve hex digits and nineteen trailing
            // zeros. Only those twelve digits must decide the address.
            var fromLongForm = new BluetoothAddress("BTH#Dev_001A7DDA7113" + new string('0', 19));

            Assert.Equal(fromText, fromBytes);
            Assert.Equal(new byte[] { 0x00, 0x1A, 0x7D, 0xDA, 0x71, 0x13 }, fromBytes.Raw);
            Assert.Equal(fromText.Raw, fromBytes.Raw);
            Assert.Equal(fromText, fromLongForm);
            Assert.True(fromText.IsValid);
            // Ordering follows the address value, so ...7113 sorts before ...7114.
            Assert.True(fromText.CompareTo(new BluetoothAddress("001A7DDA7114")) < 0);
            // Any address sorts after null, and CompareTo returns exactly 1 in that case.
            Assert.Equal(1, fromText.CompareTo(null));
            Assert.Equal(fromText.GetHashCode(), fromBytes.GetHashCode());
        }

        [Fact]
        public void InvalidBluetoothAddressesAreRefusedWithTheirMessages()
        {
            // Length is checked before the characters. The empty string and a six-character string
            // both get the length message, and a bad character gets the character-set message only
            // at full length.
            Assert.Equal("The Bluetooth address must be 12 characters in length.", BluetoothAddress.ValidateAddress(""));
            Assert.Equal("The Bluetooth address must be 12 characters in length.", BluetoothAddress.ValidateAddress("001A7D"));
            Assert.Equal("The Bluetooth address can only contain characters 0-9 and A-F.", BluetoothAddress.ValidateAddress("001A7DDA711G"));
            // A null result means valid, and lowercase hex is accepted.
            Assert.Null(BluetoothAddress.ValidateAddress("001a7dda7113"));

            Assert.Throws<ArgumentException>(() => new BluetoothAddress("001A7D"));
            // A byte array of any length other than six is refused, just as short text is.
            Assert.Throws<ArgumentException>(() => new BluetoothAddress(new byte[] { 1, 2, 3 }));
            // A default-constructed address has no raw bytes and reports itself invalid.
            Assert.False(new BluetoothAddress().IsValid);
            Assert.Null(new BluetoothAddress().Raw);
            // CompareTo does not convert a string to an address. It throws instead.
            Assert.Throws<ArgumentException>(() => new BluetoothAddress("001A7DDA7113").CompareTo("001A7DDA7113"));
        }

        [Fact]
        public void DeviceIdentifiersCompareByTypeThenSerialThenAddress()
        {
            var address = new BluetoothAddress("001A7DDA7113");
            var fob = new DeviceIdentifier("123456789", address, LLDeviceTypeEnum.LLDT_G2_FOB);
            var same = new DeviceIdentifier("123456789", new BluetoothAddress("001A7DDA7113"), LLDeviceTypeEnum.LLDT_G2_FOB);
            var otherSerial = new DeviceIdentifier("123456790", address, LLDeviceTypeEnum.LLDT_G2_FOB);
            var communicator = new DeviceIdentifier("999999999", address, LLDeviceTypeEnum.LLDT_COMMUNICATOR);

            Assert.True(fob.Equals((object)same));
            Assert.True(fob == same);
            Assert.True(fob != otherSerial);
            Assert.False(fob.Equals((object)"123456789"));
            Assert.Equal(fob.GetHashCode(), same.GetHashCode());
            // With the same type, the serials decide: 123456789 sorts before 123456790.
            Assert.True(fob.CompareTo(otherSerial) < 0);
            // The communicator's serial 999999999 is higher, yet it still sorts first. This shows
            // the device type is compared before the serial.
            Assert.True(communicator.CompareTo(fob) < 0);
            Assert.Equal(0, fob.CompareTo(same));
            Assert.Equal("[123456789/001A7DDA7113/LLDT_G2_FOB]", fob.ToString());
            // Comparing against a bare BluetoothAddress throws, not only against unrelated types.
            Assert.Throws<ArgumentException>(() => fob.CompareTo(address));
        }

        [Fact]
        public void DeviceDiscoveryPadsShortSerialsAndRefusesLongOnes()
        {
            // " 1234 " is trimmed and then left-padded with zeros to nine characters, giving
            // "000001234".
            var discovery = new DeviceDiscovery(new BluetoothAddress("001A7DDA7113"), " 1234 ", LLDeviceTypeEnum.LLDT_G2_LLVS);

            Assert.Equal("000001234", discovery.SerialNumber);
            Assert.True(discovery.CreatedWithNorraVioData);
            // Blank and null serials both become an empty string rather than a padded run of
            // zeros.
            discovery.SerialNumber = "   ";
            Assert.Equal(string.Empty, discovery.SerialNumber);
            discovery.SerialNumber = null;
            Assert.Equal(string.Empty, discovery.SerialNumber);
            // Ten digits is more than the nine allowed, so the setter throws FormatException.
            Assert.Throws<FormatException>(() => discovery.SerialNumber = "1234567890");
            Assert.False(new DeviceDiscovery().CreatedWithNorraVioData);
        }

        [Fact]
        public void LLSerialAcceptsOnlyNineDigits()
        {
            // Parse returns the text unchanged only when it is exactly nine digits.
            Assert.Equal("012345678", LLSerial.Parse("012345678"));
            Assert.Throws<ArgumentException>(() => LLSerial.Parse("12345678"));
            Assert.Throws<ArgumentException>(() => LLSerial.Parse("12345678A"));
        }

        [Fact]
        public void LLDeviceTypeParsesNamesAndFallsBackToUnknown()
        {
            Assert.Equal(LLDeviceTypeEnum.LLDT_G2_FOB, LLDeviceType.ParseType("LLDT_G2_FOB"));
            // A numeric string maps by enum value. Name matching is case-sensitive, so a lowercase
            // name falls back to LLDT_UNKNOWN.
            Assert.Equal(LLDeviceTypeEnum.LLDT_G2_LLVS, LLDeviceType.ParseType("03"));
            Assert.Equal(LLDeviceTypeEnum.LLDT_UNKNOWN, LLDeviceType.ParseType("lldt_g2_fob"));
            Assert.Equal(LLDeviceTypeEnum.LLDT_UNKNOWN, LLDeviceType.ParseType(null));
        }

        [Fact]
        public void LLDeviceTypeVerifiesOnlyVersionOneRecordsOfAKnownType()
        {
            Assert.True(VerifyRecord(1, (int)LLDeviceTypeEnum.LLDT_G2_FOB));
            Assert.False(VerifyRecord(2, (int)LLDeviceTypeEnum.LLDT_G2_FOB));
            Assert.False(VerifyRecord(1, (int)LLDeviceTypeEnum.LLDT_UNKNOWN));
            // 9 is not one of the known types, so the record is refused even at version 1.
            Assert.False(VerifyRecord(1, 9));
            // A zero pointer is refused without reading memory.
            Assert.False(LLDeviceType.Verify(IntPtr.Zero));
        }

        private static bool VerifyRecord(int version, int type)
        {
            // The record is a 4-byte version, then a 4-byte type, then a zeroed serial field of
            // LLDT_SERIAL_SZ bytes. All values are in machine byte order from BitConverter.
            byte[] record = BitConverter.GetBytes(version)
                .Concat(BitConverter.GetBytes(type))
                .Concat(new byte[(int)LLDeviceTypeConstants.LLDT_SERIAL_SZ])
                .ToArray();
            // Pinning stops the garbage collector from moving the array while Verify reads through
            // the raw pointer. The finally block releases the pin even if Verify throws.
            GCHandle pinned = GCHandle.Alloc(record, GCHandleType.Pinned);
            try
            {
                return LLDeviceType.Verify(pinned.AddrOfPinnedObject());
            }
            finally
            {
                pinned.Free();
            }
        }

        [Fact]
        public void FireAndForgetRunsTheDelegateOnAnotherThreadWithItsArguments()
        {
            var done = new ManualResetEventSlim();
            string received = null;
            int thread = 0;
            Action<string> handler = text => { received = text; thread = Thread.CurrentThread.ManagedThreadId; done.Set(); };
            Action failing = () => { throw new InvalidOperationException(); };

            // The throwing delegate is fired first, so the test also fails if its exception
            // reaches the caller or stops the next call from running.
            EventUtil.FireAndForget(failing);
            EventUtil.FireAndForget(handler, "sent");

            // The handler sets the event last, so once the wait succeeds, received and thread are
            // already written. The 5000 ms limit keeps a lost call from hanging the test.
            Assert.True(done.Wait(5000));
            Assert.Equal("sent", received);
            Assert.NotEqual(Thread.CurrentThread.ManagedThreadId, thread);
        }
    }
}
