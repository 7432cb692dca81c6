/*
 * Refit client that fetches variables by GET with action getVars, wrapped in ApiResponse.
 */
using System.Threading.Tasks;
using Refit;
using Obvabex.Desktop.Services.Models;


namespace Obvabex.Desktop.Services.Interfaces
{
    public interface ILeanplumService
    {
        [Get("/api?action=getVars")]
        Task<ApiResponse<LeanplumResponse<LeanplumVars>>> GetVars();
    }
}
