/// <summary>
/// Unknown (waiting) and Pending count as submitted; Ranked and above have online ranks.
/// </summary>
internal enum SubmissionStatus
{
    None = 0,
    Unknown = 1,
    Pending = 2,
    NotSubmitted = 3,
    Ranked = 4,
    Approved = 5,
    Qualified = 6,
    Loved = 7
}
