using System;
using System.Net;
using System.Text.RegularExpressions;

namespace Step.TellaNia.Builders
{
    /// <summary>
    /// Abstract class to use in building IpAddress, Netmask and Prefix helpers
    /// </summary>
    public abstract class IBuilder
    {
        /// <summary>
        /// Verify if ipAddress is different from 0.0.0.0
        /// </summary>
        /// <param name="ipAddress"> IpAddress to test if different from 0.0.0.0</param>
        internal void CheckIpAddress(IPAddress ipAddress)
        {
            // Reads four bytes unconditionally; an IPv6 address passes the check without its later
            // bytes being looked at.
            byte[] bytes = ipAddress.GetAddressBytes();

            // all zero case
            if (bytes[0] == 0 && bytes[1] == 0 && bytes[2] == 0 && bytes[3] == 0)
                throw new System.ArgumentException("IP must be different from 0.0.0.0");
        }

        /// <summary>
        /// Verify if ipAddress could be a sub netmask adress (not 0 in first byte
        /// Ensure error first byte not equal to "0.0.0.0"
        /// </summary>
        /// <param name="netmaskAddress">Netmask Address to verify</param>
        internal void CheckNetmaskAddress(IPAddress netmaskAddress)
        {
            byte[] bytes = netmaskAddress.GetAddressBytes();

            // all zero case
            if (bytes[0] == 0 && bytes[1] == 0 && bytes[2] == 0 && bytes[3] == 0)
                throw new System.ArgumentException("NETMASK must be different from 0.0.0.0");

            // first byte to 0 case
            if (bytes[0] == 0)
                throw new System.ArgumentException("NETMASK starting address must be different from 0. Eg: xx.0.0.0 ");
        }

        /// <summary>
        /// Check if objToCheck is different from null
        /// </summary>
        /// <param name="objToCheck">Object to verify</param>
        /// <param name="paramName">name of param to print if verification is not correct</param>
        internal void CheckNotNull(object objToCheck, string paramName)
        {
            if (objToCheck == null)
                throw new System.FormatException("BAD FORMAT - param \"" + paramName + "\" is mandatory");
        }

        /// <summary>
        /// Check if string probable no contain empty Space character
        /// </summary>
        /// <param name="strToCheck">string to check</param>
        /// <param name="paramName">name of var to display in case of error</param>
        internal void CheckNoEmptySpaces(string strToCheck, string paramName)
        {
            // Only the space character is rejected; tabs and other whitespace pass. A null string
            // throws here.
            if (strToCheck.Contains(" "))
                throw new System.FormatException("BAD FORMAT - param \"" + paramName + "\" must be without empty spaces");
        }
        /// <summary>
        /// Evalue a string to verify if IPV4 valid
        /// </summary>
        /// <param name="stringValue">value to verify</param>
        /// <param name="address">IpAddress parsed</param>
        /// <returns></returns>
        private bool EvaluateIPV4(string stringValue, out IPAddress address)
        {

            // The pattern allows only dotted-decimal with four parts of 0 to 255, so forms that
            // IPAddress.TryParse alone would accept, such as "10.1", are refused.
            Regex r = new Regex("^((25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\\.){3}(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)$");

            //on essaye le match
            if (r.IsMatch(stringValue))
            {
                // The TryParse result is ignored because the regex match already decided validity.
                IPAddress.TryParse(stringValue, out address);
                return true;
            }
            else
            {
                address = new IPAddress(0);
                return false;
            }
        }

    }
}
