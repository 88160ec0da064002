using Microsoft.AspNetCore.Components.Forms;

namespace BlazorAppCrud.Components.Crud;

// Lo subido se guarda bajo wwwroot y el sitio lo sirve tal cual: solo se admiten extensiones
// que el navegador no ejecuta (ni .html ni .svg), y hasta 10 MB, antes de escribir nada.
public static class ArchivosPermitidos
{
    public const long TamanoMaximo = 10 * 1024 * 1024; // 10 MB

    private static readonly string[] Imagenes =
        { ".jpg", ".jpeg", ".png", ".gif", ".webp", ".bmp", ".ico" };

    private static readonly string[] Documentos =
        Imagenes.Concat(new[] { ".pdf", ".txt", ".csv", ".doc", ".docx", ".xls", ".xlsx", ".ppt", ".pptx", ".odt", ".ods", ".zip" }).ToArray();

    /// <summary>
    /// Size is the browser-reported size. The extension is compared lower-cased, so "FOTO.JPG"
    /// passes, and a name without an extension is rejected.
    /// </summary>
    public static bool Admite(IBrowserFile archivo, bool esImagen) =>
        archivo.Size <= TamanoMaximo
        && (esImagen ? Imagenes : Documentos).Contains(Path.GetExtension(archivo.Name).ToLowerInvariant());
}
