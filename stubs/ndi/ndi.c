/* Stand-in for the NDI runtime (Processing.NDI.Lib.x64), which can't be had here. It holds only the
 * five finder functions that StageMonitor's NdiService calls. Its network is a text file:
 * ndi-sources.txt in the working directory, one source name a line, read again at each wait, so
 * that a changed file is a changed network. A missing file is a network with no sources.
 * The test project builds it with gcc as libProcessing.NDI.Lib.x64.so. */
#include <stdbool.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

typedef struct {
    const char *p_ndi_name;
    const char *p_url_address;
} NDIlib_source_t;

typedef struct {
    char *names;              /* the names last reported, each ended by '\n' */
    char *strings;            /* a copy of names with '\0' in place of '\n', which sources point into */
    NDIlib_source_t *sources;
    uint32_t count;
} finder_t;

bool NDIlib_initialize(void) { return true; }

void *NDIlib_find_create_v2(const void *settings)
{
    (void)settings;
    finder_t *finder = calloc(1, sizeof *finder);
    finder->names = calloc(1, 1);
    return finder;
}

/* Reads the network's names, each ended by '\n', leaving out empty lines and '\r'. */
static char *read_network(void)
{
    size_t size = 0, cap = 256;
    char *names = malloc(cap);
    FILE *file = fopen("ndi-sources.txt", "r");
    int c, line_start = 1;
    while (file && (c = fgetc(file)) != EOF) {
        if (c == '\r' || (c == '\n' && line_start)) continue;
        if (size + 3 > cap) names = realloc(names, cap *= 2);
        names[size++] = (char)c;
        line_start = c == '\n';
    }
    if (file) fclose(file);
    if (!line_start) names[size++] = '\n';
    names[size] = '\0';
    return names;
}

bool NDIlib_find_wait_for_sources(void *instance, uint32_t timeout_in_ms)
{
    finder_t *finder = instance;
    char *names = read_network();
    if (strcmp(names, finder->names) == 0) {
        free(names);
        usleep(timeout_in_ms * 1000);
        return false;
    }
    free(finder->names);
    free(finder->strings);
    free(finder->sources);
    finder->names = names;
    finder->strings = strdup(names);
    finder->count = 0;
    for (char *p = names; *p; p++) finder->count += *p == '\n';
    finder->sources = calloc(finder->count + 1, sizeof *finder->sources);
    char *name = finder->strings;
    for (uint32_t i = 0; i < finder->count; i++) {
        char *end = strchr(name, '\n');
        *end = '\0';
        finder->sources[i].p_ndi_name = name;
        finder->sources[i].p_url_address = "";
        name = end + 1;
    }
    return true;
}

const NDIlib_source_t *NDIlib_find_get_current_sources(void *instance, uint32_t *p_no_sources)
{
    finder_t *finder = instance;
    *p_no_sources = finder->count;
    return finder->sources;
}

void NDIlib_find_destroy(void *instance)
{
    finder_t *finder = instance;
    free(finder->names);
    free(finder->strings);
    free(finder->sources);
    free(finder);
}
