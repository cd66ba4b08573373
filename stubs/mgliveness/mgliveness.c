/*
 * 替身: 活体检测 SDK 的原生库 mgliveness.dll, 这里没有该库。
 * 只有控件调用的四个函数 (C 调用约定), 0 为成功, 参数有误或缓冲区不够时非 0。
 * mgl_encrypt 不加密: SDK 的密码是其厂商自有的, 这里只写出明文的 base64 文本。
 * 由项目的构建用 gcc 编译为 libmgliveness.so (Mono 为 mgliveness.dll 找的名字)。
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

enum
{
    MGL_OK = 0,
    MGL_INVALID_ARGUMENT = 1,
    MGL_BUFFER_TOO_SMALL = 2
};

typedef struct
{
    uint32_t reserved;
} mgl_handle;

/* 把 C 字符串 str 作为 JPEG 注释段 (FF FE) 插在 SOI 标记之后; embed_data 须比 len 多留注释段的长度 */
int mgl_embedString2Jpg(const uint8_t *data, uint32_t len, const char *str, uint8_t *embed_data, uint32_t *embed_len)
{
    size_t n;
    if (data == NULL || str == NULL || embed_data == NULL || embed_len == NULL
        || len < 2 || data[0] != 0xFF || data[1] != 0xD8)
    {
        return MGL_INVALID_ARGUMENT;
    }
    n = strlen(str);
    if (n + 2 > 0xFFFF)
    {
        return MGL_INVALID_ARGUMENT;
    }
    embed_data[0] = 0xFF;
    embed_data[1] = 0xD8;
    embed_data[2] = 0xFF;
    embed_data[3] = 0xFE;
    embed_data[4] = (uint8_t)((n + 2) >> 8);
    embed_data[5] = (uint8_t)((n + 2) & 0xFF);
    memcpy(embed_data + 6, str, n);
    memcpy(embed_data + 6 + n, data + 2, len - 2);
    *embed_len = (uint32_t)(len + 4 + n);
    return MGL_OK;
}

int mgl_encrypt(void *handle, const uint8_t *plain_data, uint32_t plain_len, char *cipher_data, uint32_t *cipher_len)
{
    static const char alphabet[] = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";
    uint32_t need = (plain_len + 2) / 3 * 4;
    uint32_t i;
    char *out = cipher_data;
    if (handle == NULL || plain_data == NULL || cipher_data == NULL || cipher_len == NULL)
    {
        return MGL_INVALID_ARGUMENT;
    }
    if (*cipher_len < need + 1)
    {
        *cipher_len = need;
        return MGL_BUFFER_TOO_SMALL;
    }
    for (i = 0; i < plain_len; i += 3)
    {
        uint32_t rest = plain_len - i;
        uint32_t v = (uint32_t)plain_data[i] << 16;
        if (rest > 1)
        {
            v |= (uint32_t)plain_data[i + 1] << 8;
        }
        if (rest > 2)
        {
            v |= plain_data[i + 2];
        }
        *out++ = alphabet[(v >> 18) & 63];
        *out++ = alphabet[(v >> 12) & 63];
        *out++ = rest > 1 ? alphabet[(v >> 6) & 63] : '=';
        *out++ = rest > 2 ? alphabet[v & 63] : '=';
    }
    *out = '\0';
    *cipher_len = need;
    return MGL_OK;
}

void *mgl_create_handle(void)
{
    return calloc(1, sizeof(mgl_handle));
}

int mgl_release_handle(void *handle)
{
    if (handle == NULL)
    {
        return MGL_INVALID_ARGUMENT;
    }
    free(handle);
    return MGL_OK;
}
