namespace App.Versioning
{
    using System.CodeDom.Compiler;
    using System.Resources;
    using System.Globalization;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Reflection;
    using App.Strings;

    [GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0"), DebuggerNonUserCodeAttribute]
    internal class DavMessages
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal DavMessages()
        {
        }

        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("App.Versioning.DavMessages", typeof(DavMessages).Assembly);
                }

                return resourceMan;
            }
        }

        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static string GetMessage56()
        {
            return ResourceManager.GetString(StringTable.GetString56(), resourceCulture);
        }

        internal static string GetMessage57()
        {
            return ResourceManager.GetString(StringTable.GetString57(), resourceCulture);
        }

        internal static string GetMessage58()
        {
            return ResourceManager.GetString(StringTable.GetString58(), resourceCulture);
        }

        internal static string GetMessage59()
        {
            return ResourceManager.GetString(StringTable.GetString59(), resourceCulture);
        }

        internal static string GetMessage60()
        {
            return ResourceManager.GetString(StringTable.GetString60(), resourceCulture);
        }

        internal static string GetMessage61()
        {
            return ResourceManager.GetString(StringTable.GetString61(), resourceCulture);
        }

        internal static string GetMessage62()
        {
            return ResourceManager.GetString(StringTable.GetString62(), resourceCulture);
        }

        internal static string GetMessage63()
        {
            return ResourceManager.GetString(StringTable.GetString63(), resourceCulture);
        }

        internal static string GetMessage64()
        {
            return ResourceManager.GetString(StringTable.GetString64(), resourceCulture);
        }

        internal static string GetMessage65()
        {
            return ResourceManager.GetString(StringTable.GetString65(), resourceCulture);
        }

        internal static string GetMessage66()
        {
            return ResourceManager.GetString(StringTable.GetString66(), resourceCulture);
        }

        internal static string GetMessage67()
        {
            return ResourceManager.GetString(StringTable.GetString67(), resourceCulture);
        }

        internal static string GetMessage68()
        {
            return ResourceManager.GetString(StringTable.GetString68(), resourceCulture);
        }

        internal static string GetMessage69()
        {
            return ResourceManager.GetString(StringTable.GetString69(), resourceCulture);
        }

        internal static string GetMessage70()
        {
            return ResourceManager.GetString(StringTable.GetString70(), resourceCulture);
        }

        internal static string GetMessage71()
        {
            return ResourceManager.GetString(StringTable.GetString71(), resourceCulture);
        }

        internal static string GetMessage72()
        {
            return ResourceManager.GetString(StringTable.GetString72(), resourceCulture);
        }

        internal static string GetMessage73()
        {
            return ResourceManager.GetString(StringTable.GetString73(), resourceCulture);
        }

        internal static string GetMessage74()
        {
            return ResourceManager.GetString(StringTable.GetString74(), resourceCulture);
        }

        internal static string GetMessage75()
        {
            return ResourceManager.GetString(StringTable.GetString75(), resourceCulture);
        }

        internal static string GetMessage76()
        {
            return ResourceManager.GetString(StringTable.GetString76(), resourceCulture);
        }

        internal static string GetMessage77()
        {
            return ResourceManager.GetString(StringTable.GetString77(), resourceCulture);
        }

        internal static string GetMessage78()
        {
            return ResourceManager.GetString(StringTable.GetString78(), resourceCulture);
        }

        internal static string GetMessage79()
        {
            return ResourceManager.GetString(StringTable.GetString79(), resourceCulture);
        }

        internal static string GetMessage80()
        {
            return ResourceManager.GetString(StringTable.GetString80(), resourceCulture);
        }

        internal static string GetMessage81()
        {
            return ResourceManager.GetString(StringTable.GetString81(), resourceCulture);
        }

        internal static string GetMessage82()
        {
            return ResourceManager.GetString(StringTable.GetString82(), resourceCulture);
        }

        internal static string GetMessage83()
        {
            return ResourceManager.GetString(StringTable.GetString83(), resourceCulture);
        }

        internal static string GetMessage84()
        {
            return ResourceManager.GetString(StringTable.GetString84(), resourceCulture);
        }

        internal static string GetMessage85()
        {
            return ResourceManager.GetString(StringTable.GetString85(), resourceCulture);
        }

        internal static string GetMessage86()
        {
            return ResourceManager.GetString(StringTable.GetString86(), resourceCulture);
        }

        internal static string GetMessage87()
        {
            return ResourceManager.GetString(StringTable.GetString87(), resourceCulture);
        }

        internal static string GetMessage88()
        {
            return ResourceManager.GetString(StringTable.GetString88(), resourceCulture);
        }

        internal static string GetMessage89()
        {
            return ResourceManager.GetString(StringTable.GetString89(), resourceCulture);
        }

        internal static string GetMessage90()
        {
            return ResourceManager.GetString(StringTable.GetString90(), resourceCulture);
        }

        internal static string GetMessage91()
        {
            return ResourceManager.GetString(StringTable.GetString91(), resourceCulture);
        }

        internal static string GetMessage92()
        {
            return ResourceManager.GetString(StringTable.GetString92(), resourceCulture);
        }

        internal static string GetMessage93()
        {
            return ResourceManager.GetString(StringTable.GetString93(), resourceCulture);
        }

        internal static string GetMessage94()
        {
            return ResourceManager.GetString(StringTable.GetString94(), resourceCulture);
        }

        internal static string GetMessage95()
        {
            return ResourceManager.GetString(StringTable.GetString95(), resourceCulture);
        }

        internal static string GetMessage96()
        {
            return ResourceManager.GetString(StringTable.GetString96(), resourceCulture);
        }

        internal static string GetMessage97()
        {
            return ResourceManager.GetString(StringTable.GetString97(), resourceCulture);
        }

        internal static string GetMessage98()
        {
            return ResourceManager.GetString(StringTable.GetString98(), resourceCulture);
        }

        internal static string GetMessage99()
        {
            return ResourceManager.GetString(StringTable.GetString99(), resourceCulture);
        }

        internal static string GetMessage100()
        {
            return ResourceManager.GetString(StringTable.GetString100(), resourceCulture);
        }

        internal static string GetMessage101()
        {
            return ResourceManager.GetString(StringTable.GetString101(), resourceCulture);
        }

        internal static string GetMessage102()
        {
            return ResourceManager.GetString(StringTable.GetString102(), resourceCulture);
        }

        internal static string GetMessage103()
        {
            return ResourceManager.GetString(StringTable.GetString103(), resourceCulture);
        }

        internal static string GetMessage104()
        {
            return ResourceManager.GetString(StringTable.GetString104(), resourceCulture);
        }

        internal static string GetMessage105()
        {
            return ResourceManager.GetString(StringTable.GetString105(), resourceCulture);
        }

        internal static string GetMessage106()
        {
            return ResourceManager.GetString(StringTable.GetString106(), resourceCulture);
        }

        internal static string GetMessage107()
        {
            return ResourceManager.GetString(StringTable.GetString107(), resourceCulture);
        }

        internal static string GetMessage108()
        {
            return ResourceManager.GetString(StringTable.GetString108(), resourceCulture);
        }

        internal static string GetMessage109()
        {
            return ResourceManager.GetString(StringTable.GetString109(), resourceCulture);
        }

        internal static string GetMessage110()
        {
            return ResourceManager.GetString(StringTable.GetString110(), resourceCulture);
        }

        internal static string GetMessage111()
        {
            return ResourceManager.GetString(StringTable.GetString111(), resourceCulture);
        }

        internal static string GetMessage112()
        {
            return ResourceManager.GetString(StringTable.GetString112(), resourceCulture);
        }

        internal static string GetMessage113()
        {
            return ResourceManager.GetString(StringTable.GetString113(), resourceCulture);
        }

        internal static string GetMessage114()
        {
            return ResourceManager.GetString(StringTable.GetString114(), resourceCulture);
        }

        internal static string GetMessage115()
        {
            return ResourceManager.GetString(StringTable.GetString115(), resourceCulture);
        }

        internal static string GetMessage116()
        {
            return ResourceManager.GetString(StringTable.GetString116(), resourceCulture);
        }

        internal static string GetMessage117()
        {
            return ResourceManager.GetString(StringTable.GetString117(), resourceCulture);
        }

        internal static string GetMessage118()
        {
            return ResourceManager.GetString(StringTable.GetString118(), resourceCulture);
        }

        internal static string GetMessage119()
        {
            return ResourceManager.GetString(StringTable.GetString119(), resourceCulture);
        }

        internal static string GetMessage120()
        {
            return ResourceManager.GetString(StringTable.GetString120(), resourceCulture);
        }

        internal static string GetMessage121()
        {
            return ResourceManager.GetString(StringTable.GetString121(), resourceCulture);
        }

        internal static string GetMessage122()
        {
            return ResourceManager.GetString(StringTable.GetString122(), resourceCulture);
        }

        internal static string GetMessage123()
        {
            return ResourceManager.GetString(StringTable.GetString123(), resourceCulture);
        }

        internal static string GetMessage124()
        {
            return ResourceManager.GetString(StringTable.GetString124(), resourceCulture);
        }

        internal static string GetMessage125()
        {
            return ResourceManager.GetString(StringTable.GetString125(), resourceCulture);
        }

        internal static string GetMessage126()
        {
            return ResourceManager.GetString(StringTable.GetString126(), resourceCulture);
        }

        internal static string GetMessage127()
        {
            return ResourceManager.GetString(StringTable.GetString127(), resourceCulture);
        }

        internal static string GetMessage128()
        {
            return ResourceManager.GetString(StringTable.GetString128(), resourceCulture);
        }

        internal static string GetMessage129()
        {
            return ResourceManager.GetString(StringTable.GetString129(), resourceCulture);
        }

        internal static string GetMessage130()
        {
            return ResourceManager.GetString(StringTable.GetString130(), resourceCulture);
        }

        internal static string GetMessage131()
        {
            return ResourceManager.GetString(StringTable.GetString131(), resourceCulture);
        }

        internal static string GetMessage132()
        {
            return ResourceManager.GetString(StringTable.GetString132(), resourceCulture);
        }

        internal static string GetMessage133()
        {
            return ResourceManager.GetString(StringTable.GetString133(), resourceCulture);
        }

        internal static string GetMessage134()
        {
            return ResourceManager.GetString(StringTable.GetString134(), resourceCulture);
        }

        internal static string GetMessage135()
        {
            return ResourceManager.GetString(StringTable.GetString135(), resourceCulture);
        }

        internal static string GetMessage136()
        {
            return ResourceManager.GetString(StringTable.GetString136(), resourceCulture);
        }

        internal static string GetMessage137()
        {
            return ResourceManager.GetString(StringTable.GetString137(), resourceCulture);
        }

        internal static string GetMessage138()
        {
            return ResourceManager.GetString(StringTable.GetString138(), resourceCulture);
        }

        internal static string GetMessage139()
        {
            return ResourceManager.GetString(StringTable.GetString139(), resourceCulture);
        }

        internal static string GetMessage140()
        {
            return ResourceManager.GetString(StringTable.GetString140(), resourceCulture);
        }

        internal static string GetMessage141()
        {
            return ResourceManager.GetString(StringTable.GetString141(), resourceCulture);
        }

        internal static string GetMessage142()
        {
            return ResourceManager.GetString(StringTable.GetString142(), resourceCulture);
        }

        internal static string GetMessage143()
        {
            return ResourceManager.GetString(StringTable.GetString143(), resourceCulture);
        }

        internal static string GetMessage144()
        {
            return ResourceManager.GetString(StringTable.GetString144(), resourceCulture);
        }

        internal static string GetMessage145()
        {
            return ResourceManager.GetString(StringTable.GetString145(), resourceCulture);
        }

        internal static string GetMessage146()
        {
            return ResourceManager.GetString(StringTable.GetString146(), resourceCulture);
        }

        // The named messages are hidden; each returns its own name in place of the text.
        internal static string GetInvalidRangeMessage() => nameof(GetInvalidRangeMessage);
        internal static string GetRequestFailedMessage() => nameof(GetRequestFailedMessage);
        internal static string LicenseElementsMissing() => nameof(LicenseElementsMissing);
        internal static string LicenseParseFailed() => nameof(LicenseParseFailed);
        internal static string ProductNotLicensed() => nameof(ProductNotLicensed);
        internal static string LicenseNotAccepted() => nameof(LicenseNotAccepted);
        internal static string InvalidLicenseDate() => nameof(InvalidLicenseDate);
        internal static string InvalidReleaseDate() => nameof(InvalidReleaseDate);
        internal static string InvalidLicenseSignature() => nameof(InvalidLicenseSignature);
        internal static string LicenseExpired() => nameof(LicenseExpired);
    }
}
