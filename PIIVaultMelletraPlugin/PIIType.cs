/*
 * Lists the PII roles a data field can take, each with a Description text for display. The
 * underlying int values run from 0 to 21 in declaration order, so inserting or reordering members
 * changes the numbers of the members after them.
 */
using System.ComponentModel;

namespace PIIVaultMelletraPlugin
{
    public enum PIIType : int
    {

        /// <summary>
        /// Is 0, and so is also the value of an uninitialized PIIType.
        /// </summary>
        [Description("Non-PII Data Field")] Data,
        [Description("Unique Key to Individual")] SourceSystemKey,
        [Description("First Name")] FirstName,
        [Description("Last Name")] LastName,
        [Description("Middle Name")] MiddleName,
        [Description("Date of Birth")] DOB,
        [Description("Gender")] Gender,
        [Description("Phone Number")] PhoneNumber,
        [Description("Phone Type (Home/Cell/Work)")] PhoneType,
        [Description("Email Address")] EmailAddress,
        [Description("Type of Address")] AddressType,
        [Description("Address Line 1")] AddressLine1,
        [Description("Address Line 2")] AddressLine2,
        [Description("Address Line 3")] AddressLine3,
        [Description("Address Line 4")] AddressLine4,
        [Description("City")] City,
        [Description("State / State Code")] StateCode,
        [Description("Post / Zip Code")] PostalCode,
        [Description("County")] County,
        [Description("Country")] Country,
        [Description("Additional Key Type (SSN/DL#/Etc.)")] KeyType,
        [Description("Additional Key Value")] KeyValue,

    }

}
