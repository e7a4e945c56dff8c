/*
 * Carries one trainee's training progress as plain settable properties: name, status text,
 * whole-number percentage, and optional start and completion strings, each with separate date and
 * time strings.
 */
namespace elralin.Application.Responses.AdminResponses.TrainingResponses
{
    public class TrainingProgressListResponse
    {
        /// <summary>
        /// Without an initializer this stays null until set, whereas Status starts as an empty
        /// string.
        /// </summary>
        public string TraineeName {get ; set ;}
        public string Status {get ;set ; } = string.Empty;
        public int Percentage { get ; set ; } 
        public string? StartedAt { get ; set ; } 
        public string? StartedAtDate { get ; set ; } 
        public string? StartedAtTime { get ; set ; } 
        public string? CompletedAt { get; set; }
        public string? CompletedAtDate { get; set; }
        public string? CompletedAtTime { get; set; }
    }
    
    
    
    
}
