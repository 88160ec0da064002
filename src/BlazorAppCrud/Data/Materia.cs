/*
 * Entity keeping CursoId and ProfesorId as plain integers, without navigation properties.
 */
namespace BlazorAppCrud.Data;

public class Materia
{
    public int Id { get; set; }

    public string Nombre { get; set; } = string.Empty;

    public int CursoId { get; set; }

    public int ProfesorId { get; set; }
}
