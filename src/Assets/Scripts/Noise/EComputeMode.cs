/// <summary>
/// Selects where noise is computed: GPU, CPU with jobs, or plain C#.
/// </summary>
public enum EComputeMode
{
    GPU,
    CPU_UsingJobsSystem,
    CPU_CSharp,
}
