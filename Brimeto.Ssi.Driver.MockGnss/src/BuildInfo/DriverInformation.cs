/*
 * Supplies fixed identity details for the mock GNSS driver. UniqueId builds a new Guid from the
 * same string on every read.
 */
using System;
using Brimeto.Ssi;
namespace BuildInfo
{
    internal class DriverInformation : IDriverInformation
    {
        public Guid UniqueId =>
            new Guid("12326F74-615E-444f-B900-ACCBE3F4EF98");
        public string DisplayName => "Brimeto Mock Gnss";
        public string Version => "2020.3.73.22046";
        public string Copyright => "Copyright (c) 2020, Brimeto Inc.";
        public string LicenseName => "BrimetoMockGnss";
    }
}
