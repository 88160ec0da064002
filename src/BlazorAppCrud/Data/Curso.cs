/*
 * Entity holding an integer Id key and a Nombre string.
 */
namespace BlazorAppCrud.Data;

public class Curso
{
    public int Id { get; set; }

    public string Nombre { get; set; } = string.Empty;
}
