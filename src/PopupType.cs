/// <summary>
/// Kinds of questionnaire popup.
/// </summary>
public enum PopupType
{
    Instructional,
    Question,
    MultipleChoiceQuestion
}
