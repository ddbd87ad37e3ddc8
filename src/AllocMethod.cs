/*
 * Enumerates two allocation choices, HGlobal as 0 and CoTaskMem as 1.
 */
namespace Valrolio
{
    internal enum AllocMethod
    {
        HGlobal = 0,
        CoTaskMem = 1,
    }
}
