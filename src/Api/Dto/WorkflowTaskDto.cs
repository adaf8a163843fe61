/*
 * Workflow status name of an image, which FilterByWorkflowState compares against "Approved".
 */
namespace AdaptiveImages.Frontify.Api.Dto;

internal class WorkflowTaskWrapperDto
{
    public WorkflowTaskDto Status { get; set; } = default!;
}

internal class WorkflowTaskDto
{
    public string Name { get; set; } = default!;
}
