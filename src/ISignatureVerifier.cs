/*
 * Contract for a true-or-false check of one file given by path.
 */
namespace Valrolio
{
    public interface ISignatureVerifier
    {
        bool IsValid(string filePath);
    }
}
