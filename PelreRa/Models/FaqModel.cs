/*
 * Holds one question-and-answer pair as two plain strings.
 */
namespace PelreRa.Models
{
    public class FaqModel
    {
        public string Question { get; set; }
        public string Answer { get; set; }
    }
}
