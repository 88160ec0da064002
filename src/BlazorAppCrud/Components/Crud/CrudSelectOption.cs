/*
 * Holds one option for a selection list: a numeric key and its display text.
 */
namespace BlazorAppCrud.Components.Crud
{
    public class CrudSelectOption
    {
        public int Id { get; set; }

        public string Texto { get; set; } = "";
    }
}
