/*
 * Stand-in for the native calculation engine Be26Eng (the maker's binary, which is not to be had).
 * It is NOT an energy calculation. It answers from the model XML it is given, in the result
 * formats the app reads (BeCalcResult, HtmlConverter): Be06Res gives a be05results document that
 * names the building and carries its heated area as Aopvarmet, Be06Keys a be05key_fig document
 * that names the building, and a model whose building has no ventilation zone gets diagnostic E001.
 * Built with gcc into libBe26Eng.so by Be26Eng.targets, which Be26Native.csproj imports.
 *
 * Buffer protocol (NativeCalculationService.InvokeXmlExport):
 *   model  the model XML, Latin-1, zero-terminated
 *   mem    the caller's buffer, *max bytes long on entry
 *   *max   on return the length of the answer in bytes (Latin-1, no terminator)
 *   return mem when the answer is in it; NULL when it does not fit (then *max is larger than the
 *          buffer, and the caller calls again with a buffer of *max bytes), or when the model has
 *          no building to answer for (then *max is 0).
 */
#define _GNU_SOURCE
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

/* The first tag <name ...> at or after p that starts before end, or NULL. */
static const char *find_tag(const char *p, const char *end, const char *name)
{
    size_t n = strlen(name);
    for (; (p = strchr(p, '<')) != NULL && p < end; p++)
        if (strncmp(p + 1, name, n) == 0 && p[n + 1] != '\0' && strchr(" \t\r\n/>", p[n + 1]))
            return p;
    return NULL;
}

/* The raw text of the child element <name> inside [p, end), its length in *len; NULL when absent. */
static const char *child_text(const char *p, const char *end, const char *name, size_t *len)
{
    const char *tag = find_tag(p, end, name), *text, *close;
    if (tag == NULL || (text = strchr(tag, '>')) == NULL || text >= end)
        return NULL;
    if (text[-1] == '/') { *len = 0; return text; } /* <name/> */
    if ((close = strstr(++text, "</")) == NULL || close >= end)
        return NULL;
    *len = (size_t)(close - text);
    return text;
}

/* Text that is already escaped for element content; in a double-quoted attribute '"' must go too. */
static void put_attr(FILE *f, const char *s, size_t len)
{
    for (size_t i = 0; i < len; i++)
        if (s[i] == '"') fputs("&quot;", f); else fputc(s[i], f);
}

/* Writes the answer document for the model into mem under the protocol above. */
static unsigned char *answer(const char *model, unsigned char *mem, int *max, int lang,
                             const char *root, const char *head, const char *head_id, int with_area)
{
    const char *building = find_tag(model, model + strlen(model), "BUILDING"), *end, *name, *vent, *ae;
    size_t name_len, vent_len, ae_len;
    int capacity = *max;
    *max = 0;
    if (building == NULL || (end = strstr(building, "</BUILDING>")) == NULL)
        return NULL;
    if ((name = child_text(building, end, "id", &name_len)) == NULL) { name = ""; name_len = 0; }
    vent = child_text(building, end, "has_ventilation", &vent_len);
    ae = child_text(building, end, "ae", &ae_len);

    char *doc = NULL;
    size_t size = 0;
    FILE *f = open_memstream(&doc, &size);
    fprintf(f, "<?xml version=\"1.0\" encoding=\"ISO-8859-1\"?>\n<%s model=\"", root);
    put_attr(f, name, name_len);
    fputs("\">\n", f);
    if (vent == NULL || memchr(vent, '#', vent_len) == NULL)
    {
        /* The building refers to no ventilation zone: diagnostic as BeCalcResult.TryReadDiagnostic reads it. */
        fputs("  <diagnostics><error code=\"E001\">", f);
        fputs(lang == 1 ? "The building has no ventilation zone."
                        : "Bygningen har ingen ventilationszone.", f);
        fputs("</error></diagnostics>\n", f);
    }
    else
    {
        fprintf(f, "  <table head=\"%s: ", head);
        put_attr(f, name, name_len);
        fprintf(f, "\" id=\"%s\" />\n", head_id);
        if (with_area && ae != NULL)
        {
            /* Result numbers use the Danish decimal comma; model numbers a point (or a comma). */
            fputs("  <Aopvarmet>", f);
            for (size_t i = 0; i < ae_len; i++)
                fputc(ae[i] == '.' ? ',' : ae[i], f);
            fputs("</Aopvarmet>\n", f);
        }
    }
    fprintf(f, "</%s>\n", root);
    fclose(f);

    *max = (int)size;
    unsigned char *result = NULL;
    if ((int)size <= capacity)
    {
        memcpy(mem, doc, size);
        result = mem;
    }
    free(doc);
    return result;
}

int Be06Init(void)
{
    return 0;
}

unsigned char *Be06Res(const char *model, unsigned char *mem, int *max, int lang)
{
    return answer(model, mem, max, lang, "be05results", "Be26 resultater", "title_res", 1);
}

unsigned char *Be06Keys(const char *model, unsigned char *mem, int *max, int lang)
{
    return answer(model, mem, max, lang, "be05key_fig", "Be26 n\xf8gletal", "title_key", 0);
}
