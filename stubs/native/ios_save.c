/* Stand-in for the iOS save plug-in that SFIOSSaveGame calls through DllImport("__Internal"):
   each save is a file in the folder that PONG_SAVES names (pong-saves by default). */
#include <stdio.h>
#include <stdlib.h>
#include <sys/stat.h>

typedef void (*saved_cb)(int result);
typedef void (*loaded_cb)(int num_bytes, void *bytes);
typedef int (*conflict_cb)(int num_bytes1, void *bytes1, int num_bytes2, void *bytes2);

static void path_of(const char *name, char *path, size_t size)
{
    const char *folder = getenv("PONG_SAVES");
    if (!folder) folder = "pong-saves";
    mkdir(folder, 0755);
    snprintf(path, size, "%s/%s.ios", folder, name);
}

void IOSSaveGame(const char *name, const unsigned char *data, int length, saved_cb callback)
{
    char path[4096];
    path_of(name, path, sizeof path);
    FILE *f = fopen(path, "wb");
    int ok = f != NULL && fwrite(data, 1, (size_t)length, f) == (size_t)length;
    if (f) ok = fclose(f) == 0 && ok;
    callback(ok);
}

void IOSLoadGame(const char *name, loaded_cb callback, conflict_cb conflict)
{
    char path[4096];
    path_of(name, path, sizeof path);
    FILE *f = fopen(path, "rb");
    if (!f) { callback(0, NULL); return; }
    fseek(f, 0, SEEK_END);
    long length = ftell(f);
    fseek(f, 0, SEEK_SET);
    unsigned char *data = malloc(length > 0 ? (size_t)length : 1);
    size_t read = fread(data, 1, (size_t)length, f);
    fclose(f);
    callback((int)read, data);
    free(data);
}
