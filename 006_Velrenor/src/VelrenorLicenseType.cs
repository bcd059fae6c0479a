/*
 * Lists license kinds bracketed by _lowerBound (0) and _upperBound (8); values 1 to 7 lie between
 * them.
 */
using System.Web.Services.Protocols;
using System.Drawing.Imaging;

namespace Velrenor
{
    enum VelrenorLicenseType
    {
        _lowerBound,
        Trial,
        Unregistered,
        RegisteredFreeware,
        Express,
        Academic,
        Full,
        unknown,
        _upperBound
    }
}
