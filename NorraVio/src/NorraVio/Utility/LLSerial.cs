using System;

namespace NorraVio.Utility
{
    /// <summary>
    /// Checks the serial number format.
    /// </summary>
    public static class LLSerial
    {
        /// <summary>
        ///   Parses a NorraVio Serial Number string and returns a string representation of
        ///   same value.
        /// </summary>
        /// <param name="serial">string representation of NorraVio Serial Number to parse</param>
        /// <returns>string representation of NorraVio Serial Number</returns>
        /// <exceptions cref="ArgumentException">If serial is not properly formatted</exceptions>
        public static string Parse(string serial)
        {
            // Exactly nine characters are required; a null serial throws NullReferenceException.
            if (serial.Length != 9)
            {
                throw new ArgumentException();
            }
            try
            {
                // Each character must parse as a byte on its own, so only digits are accepted.
                for (int i = 0; i < 9; i++)
                {
                    byte.Parse(serial[i].ToString());
                }
            }
            catch (FormatException ex)
            {
                throw new ArgumentException(ex.Message, ex);
            }
            catch (OverflowException ex2)
            {
                throw new ArgumentException(ex2.Message, ex2);
            }
            catch (ArgumentException)
            {
                throw;
            }
            // A valid input is returned as it is, with no trimming or padding.
            return serial;
        }
    }
}
