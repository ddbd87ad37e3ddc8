/*
 * Contract for a true-or-false check of a single file given by name.
 */
namespace Valrolio
{
    public interface IAuthenticodePolicyVerifier
    {
        bool IsValid(string fileName);
    }
}
