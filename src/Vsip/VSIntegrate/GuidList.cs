/*
 * Holds the GUID strings that identify the package, its command set and its tool-window
 * persistence as compile-time constants, so they can appear in attributes.
 */
using System;

namespace Vsip.VSIntegrate
{
    static class GuidList
    {
        public const string guidVSIntegratePkgString = "446DDE99-92B3-40c3-9FEA-2168CFF60ABA";
        public const string guidVSIntegrateCmdSetString = "e95b4683-02b7-45ce-8b8c-56bdf985f189";
        public const string guidToolWindowPersistanceString = "497b939b-2d17-4e74-8f59-aa58cfb60bec";

        /// <summary>
        /// Parses the command-set string once into a Guid for code that needs the Guid type rather
        /// than a string.
        /// </summary>
        public static readonly Guid guidVSIntegrateCmdSet = new Guid(guidVSIntegrateCmdSetString);
    };
}
