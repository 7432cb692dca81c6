namespace Obvabex.Application.Models
{
    /// <summary>
    /// The texts and images of a two-action modal.
    /// </summary>
    public class ModalInfo
    {
        public string Header { get; set; }
        public string HeaderImage { get; set; }
        public string Message { get; set; }
        public string MessageImage { get; set; }
        public string PrimaryButtonText { get; set; }
        public string SecondaryButtonText { get; set; }
        public double WindowWidth { get; set; } = double.NaN;
    }
}
