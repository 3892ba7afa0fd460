/*
 * Lists pressure units by abbreviation, such as atm, mmHg, bar, pa and psi, as selectable options.
 */
namespace DranoBex.Runtime.Type.Base
{
    public enum Pressure
    {
        atm,
        ta,
        mmHg,
        cmHg,
        inHg,
        cmH2O,
        ftH2O,
        inH2O,
        mBar,
        bar,
        pa,
        hpa,
        kpa,
        Mpa,
        psf,
        psi,
        ksi,
        kgf_cm,
        kgf_m,
        torr,
    }
}
