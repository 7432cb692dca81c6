/*
 * Button states with implicit values: Ready 0, Processing 1, Success 2.
 */
namespace Obvabex.Application.Models
{
    public enum ButtonStatusEnum { Ready, Processing, Success }
}
