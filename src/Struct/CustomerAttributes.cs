namespace SolraZo.Struct
{
    // The fields of a customer in Visma (table 0).
    public enum CustomerAttributes
    {
        /// <summary>
        /// Each value is a fixed field index in table 0, so keep the gaps and never renumber.
        /// </summary>
        number = 0,
        name = 1,
        address = 3,
        zip = 6,
        city = 7,
        phone0 = 9,
        phone1 = 10,
        registrationNumber = 25,
        vatNumber = 59,
        email = 62,
        countryCodeUpper = 70,
        note = 91,
        reversedVat = 95
    }
}
