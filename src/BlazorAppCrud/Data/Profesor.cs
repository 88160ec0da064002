/*
 * Entity with an integer Id key and separate Nombres and Apellidos.
 */
namespace BlazorAppCrud.Data;

public class Profesor
{
    public int Id { get; set; }

    public string Nombres { get; set; } = string.Empty;

    public string Apellidos { get; set; } = string.Empty;
}
