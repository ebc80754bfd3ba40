/*
 * Zero is Undefined, so an unassigned ActiveGPU field reads as Undefined.
 */
namespace LansaVex
{
    public enum ActiveGPU
    {
        Undefined = 0,
        Intel = 1,
        AMD = 2,
        Nvidia = 3
    }
}
