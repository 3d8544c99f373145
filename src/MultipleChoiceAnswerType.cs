/// <summary>
/// Answer of a multiple-choice question; None when nothing is chosen. The names are sent to the
/// server as they are spelled.
/// </summary>
public enum MultipleChoiceAnswerType
{
    None,
    A,
    B,
    C,
    D
}
