/*
 * Processing states, with NoTablesToExtract as its own outcome beside Error and Finished.
 */
namespace Obvabex.Application.Models
{
    public enum ProcessingStatusEnum { Inactive, InProgress, Error, Finished, NoTablesToExtract }
}
