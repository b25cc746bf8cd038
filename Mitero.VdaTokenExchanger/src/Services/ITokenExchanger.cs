/*
 * Declares the one asynchronous exchange operation the entry point awaits.
 */
using System.Threading.Tasks;

namespace Mitero.VdaTokenExchanger.Services
{
    public interface ITokenExchanger
    {
        Task ExchangeAsync();
    }
}
