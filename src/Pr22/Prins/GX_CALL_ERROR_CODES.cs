/*
 * Holds one internal call code, GetError, equal to the Error group base value.
 */
namespace Pr22.Prins;

internal enum GX_CALL_ERROR_CODES
{
    GetError = 268500992
}
