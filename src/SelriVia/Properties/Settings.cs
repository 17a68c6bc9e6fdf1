/*
 * Holds per-user application settings on top of ApplicationSettingsBase: login credentials, a
 * from/to date range and four checkbox flags. Each property reads and writes its value through the
 * base class's string indexer, keyed by the property's own name. Every caller shares the one
 * synchronized instance exposed as Default. Assigning a property changes only the in-memory value;
 * ApplicationSettingsBase writes it to the user's settings store only when Save is called on that
 * instance.
 */
using System;
using System.Configuration;

namespace SelriVia.Properties
{
    internal sealed partial class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the new instance so its indexer can be used from several threads. The
        /// field is initialized once, when the type is first used.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// The indexer key must match the property name exactly. ApplicationSettingsBase looks
        /// settings up by property name and throws SettingsPropertyNotFoundException on a mismatch,
        /// so renaming the property means renaming the key too.
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValue("")]
        public string Username
        {
            get { return ((string)(this["Username"])); }
            set { this["Username"] = value; }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("")]
        public string Password
        {
            get { return ((string)(this["Password"])); }
            set { this["Password"] = value; }
        }

        /// <summary>
        /// The default string is converted to DateTime. While no user value has been saved, this
        /// reads as DateTime.MinValue, which callers can compare against.
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValue("0001-01-01")]
        public DateTime FromDate
        {
            // This is an unboxing cast, so a stored value that is not a DateTime throws
            // InvalidCastException rather than falling back to the default.
            get { return ((DateTime)(this["FromDate"])); }
            set { this["FromDate"] = value; }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("0001-01-01")]
        public DateTime ToDate
        {
            get { return ((DateTime)(this["ToDate"])); }
            set { this["ToDate"] = value; }
        }

        /// <summary>
        /// The default string "False" converts to false, so each of the four flags starts unset
        /// until the user saves one.
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValue("False")]
        public bool markInvoicesAsPrinted
        {
            get { return ((bool)(this["markInvoicesAsPrinted"])); }
            set { this["markInvoicesAsPrinted"] = value; }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("False")]
        public bool customerInvoiceCheckbox
        {
            get { return ((bool)(this["customerInvoiceCheckbox"])); }
            set { this["customerInvoiceCheckbox"] = value; }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("False")]
        public bool vendorInvoiceCheckbox
        {
            get { return ((bool)(this["vendorInvoiceCheckbox"])); }
            set { this["vendorInvoiceCheckbox"] = value; }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("False")]
        public bool sendPaymentsCheckbox
        {
            get { return ((bool)(this["sendPaymentsCheckbox"])); }
            set { this["sendPaymentsCheckbox"] = value; }
        }
    }
}
