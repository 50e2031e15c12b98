namespace Brisania.Licensing.Common.Models
{
    /// <summary>
    /// Manages serial number as string
    /// </summary>
    public class ClientSerial
    {
        /// <summary>
        /// Separates the fields in the string form, so field values must not contain it or parsing
        /// shifts them.
        /// </summary>
        private const char Delimiter = '~';

        #region Instance properties

        #region MachineSerial

        public string MachineSerial { get; private set; }

        #endregion

        #region LicenseCode

        public string LicenseCode { get; private set; }

        #endregion

        #region Username

        /// <summary>
        /// Gets the username
        /// </summary>
        public string Username { get; private set; }

        #endregion

        #region IsValid

        /// <summary>
        /// Determines whether serial contains valid data
        /// </summary>
        public bool IsValid
        {
            get
            {
                // A machine serial alone is enough; otherwise both license code and username are
                // required.
                return !string.IsNullOrEmpty(MachineSerial) || (!string.IsNullOrEmpty(LicenseCode) && !string.IsNullOrEmpty(Username));
            }
        }

        #endregion

        #endregion

        #region Constructor

        /// <summary>
        /// Used by the string conversion, which sets properties through object initializers.
        /// </summary>
        private ClientSerial()
        {
        }

        /// <summary>
        /// Intializes a new instance of ClientSerial class
        /// </summary>
        /// <param name="machineSerial">Machine serial</param>
        public ClientSerial(string machineSerial)
        {
            MachineSerial = machineSerial;
        }

        /// <summary>
        /// Intializes a new instance of ClientSerial class
        /// </summary>
        /// <param name="username">Company Username</param>
        /// <param name="licenseCode">Company license code</param>
        public ClientSerial(string username, string licenseCode)
        {
            Username = username;
            LicenseCode = licenseCode;
        }

        #endregion

        #region Instance methods

        /// <summary>
        /// Returns the string represenatation of the object
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Trim drops empty edge fields: machine serial "M1" gives "M1~~" then "M1"; code "C1"
            // with user "u" gives "~C1~u" then "C1~u".
            return string.Format("{0}{1}{2}{3}{4}", MachineSerial, Delimiter, LicenseCode, Delimiter, Username).Trim(Delimiter);
        }

        #endregion

        #region Operators

        #region Implicit operators from string

        /// <summary>
        /// Converts a string to ClientSerial
        /// </summary>
        /// <param name="value">a string to convert</param>
        public static implicit operator ClientSerial(string value)
        {
            //-- Return an empty serial if value is null or empty
            if (string.IsNullOrEmpty(value))
            {
                // The result is not null, but IsValid is false.
                return new ClientSerial();
            }

            //-- Split serial parts with delimiter
            var parts = value.Split(Delimiter);

            //-- If there is one part then this is machine serial
            if (parts.Length == 1)
            {
                // A single part is a machine serial; with more parts only the first two are read.
                return new ClientSerial
                {
                    MachineSerial = parts[0]
                };
            }

            //-- If there is more than one part then these are license code and username
            return new ClientSerial
            {
                LicenseCode = parts[0],
                Username = parts[1]
            };
        }

        #endregion

        #region Implicit operators

        /// <summary>
        /// Converts a ClientSerial to a string
        /// </summary>
        /// <param name="value">ClientSerial to convert to string</param>
        public static implicit operator string(ClientSerial value)
        {
            // A null serial gives null here, but a null string converts to an empty serial.
            return value == null ? null : value.ToString();
        }

        #endregion

        #endregion
    }
}
