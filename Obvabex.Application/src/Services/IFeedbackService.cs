/*
 * Sends email feedback text, or a tool rating with a comment, asynchronously.
 */
using System.Threading.Tasks;

namespace Obvabex.Application.Services
{
    public interface IFeedbackService
    {
        Task SendFeedBackAsync(string email, string text);
        Task SendRatingCommentAsync(string tool, int rating, string comment);
    }
}
