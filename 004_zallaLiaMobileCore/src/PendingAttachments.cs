/// <summary>
/// Carries a project's ID and name with an attachment number string.
/// </summary>
public class PendingAttachments
{
	public int ProjectID { get; set; }

	public string ProjectName { get; set; }

	public string AttachmentNumber { get; set; }
}
