/*
 * Stand-in for msi.dll, the Windows Installer library, for the installer bootstrapper
 * (the bootstrapper's NativeMethods.cs: MsiEnumRelatedProducts, MsiGetProductInfo). Windows Installer can't be
 * had here; Mono loads this library as libmsi.so for [DllImport("msi.dll")]: it
 * strips ".dll" and tries lib<name>.so beside the calling assembly, then on LD_LIBRARY_PATH
 * (the Makefile builds it into bin/).
 *
 * Decisions:
 * - The installed products are the lines of one product list file, shared with the msiexec.exe
 *   stand-in (which writes it): the path is the environment variable MSI_STANDIN_PRODUCTS, or
 *   /var/lib/msi-standin/products when it is unset. A missing file means no product is installed.
 * - Each line is "<UpgradeCode> <ProductCode> <VersionString> <ProductName>", separated by single
 *   tabs, codes in braced upper-case GUID form. Blank lines and lines starting with '#' are skipped.
 * - Strings are UTF-16 (the code declares CharSet.Unicode, which Mono marshals as UTF-16 on Linux
 *   too); codes and versions are ASCII.
 * - Only the members the code calls are here, with the return codes Windows documents:
 *   0 ERROR_SUCCESS, 87 ERROR_INVALID_PARAMETER, 234 ERROR_MORE_DATA, 259 ERROR_NO_MORE_ITEMS,
 *   1605 ERROR_UNKNOWN_PRODUCT, 1608 ERROR_UNKNOWN_PROPERTY. MsiGetProductInfo answers the
 *   property "VersionString" (the only one the code reads); other names give 1608.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define ERROR_SUCCESS 0u
#define ERROR_INVALID_PARAMETER 87u
#define ERROR_MORE_DATA 234u
#define ERROR_NO_MORE_ITEMS 259u
#define ERROR_UNKNOWN_PRODUCT 1605u
#define ERROR_UNKNOWN_PROPERTY 1608u

#define GUID_CHARS 38

struct product {
    char upgrade_code[64];
    char product_code[64];
    char version[64];
};

static const char *product_list_path(void)
{
    const char *path = getenv("MSI_STANDIN_PRODUCTS");
    return (path != NULL && path[0] != '\0') ? path : "/var/lib/msi-standin/products";
}

/* Copies a NUL-terminated UTF-16 string into ASCII; returns 0 when it doesn't fit or isn't ASCII. */
static int utf16_to_ascii(const uint16_t *in, char *out, size_t out_size)
{
    size_t i = 0;
    for (; in[i] != 0; i++) {
        if (i + 1 >= out_size || in[i] > 0x7f) {
            return 0;
        }
        out[i] = (char)in[i];
    }
    out[i] = '\0';
    return 1;
}

static void ascii_to_utf16(const char *in, uint16_t *out)
{
    size_t i = 0;
    for (; in[i] != '\0'; i++) {
        out[i] = (uint16_t)(unsigned char)in[i];
    }
    out[i] = 0;
}

/* Reads the next product line from the list; returns 1 for a product, 0 at the end. */
static int next_product(FILE *f, struct product *p)
{
    char line[1024];
    while (fgets(line, sizeof line, f) != NULL) {
        line[strcspn(line, "\r\n")] = '\0';
        if (line[0] == '\0' || line[0] == '#') {
            continue;
        }
        char *upgrade = strtok(line, "\t");
        char *product = strtok(NULL, "\t");
        char *version = strtok(NULL, "\t");
        if (upgrade == NULL || product == NULL || version == NULL
            || strlen(upgrade) >= sizeof p->upgrade_code || strlen(product) >= sizeof p->product_code
            || strlen(version) >= sizeof p->version) {
            continue;
        }
        strcpy(p->upgrade_code, upgrade);
        strcpy(p->product_code, product);
        strcpy(p->version, version);
        return 1;
    }
    return 0;
}

/*
 * Enumerates the products installed with the given upgrade code: the product code of the
 * iProductIndex-th one (in list order) is written to lpProductBuf (at least 39 characters).
 */
uint32_t MsiEnumRelatedProductsW(const uint16_t *lpUpgradeCode, uint32_t dwReserved, uint32_t iProductIndex, uint16_t *lpProductBuf)
{
    char upgrade_code[64];
    if (lpUpgradeCode == NULL || dwReserved != 0 || lpProductBuf == NULL
        || !utf16_to_ascii(lpUpgradeCode, upgrade_code, sizeof upgrade_code)
        || strlen(upgrade_code) != GUID_CHARS) {
        return ERROR_INVALID_PARAMETER;
    }

    FILE *f = fopen(product_list_path(), "r");
    if (f == NULL) {
        return ERROR_NO_MORE_ITEMS;
    }

    struct product p;
    uint32_t index = 0;
    uint32_t result = ERROR_NO_MORE_ITEMS;
    while (next_product(f, &p)) {
        if (strcasecmp(p.upgrade_code, upgrade_code) != 0) {
            continue;
        }
        if (index++ == iProductIndex) {
            if (strlen(p.product_code) != GUID_CHARS) {
                continue;
            }
            ascii_to_utf16(p.product_code, lpProductBuf);
            result = ERROR_SUCCESS;
            break;
        }
    }
    fclose(f);
    return result;
}

/*
 * Reads a property of an installed product. *pcchValueBuf is the buffer size in characters on
 * input and the value length (without the terminator) on output; a buffer too small gives
 * ERROR_MORE_DATA with the needed length.
 */
uint32_t MsiGetProductInfoW(const uint16_t *szProduct, const uint16_t *szProperty, uint16_t *lpValueBuf, int32_t *pcchValueBuf)
{
    char product_code[64];
    char property[64];
    if (szProduct == NULL || szProperty == NULL
        || (lpValueBuf != NULL && pcchValueBuf == NULL)
        || !utf16_to_ascii(szProduct, product_code, sizeof product_code)
        || strlen(product_code) != GUID_CHARS) {
        return ERROR_INVALID_PARAMETER;
    }
    if (!utf16_to_ascii(szProperty, property, sizeof property)) {
        return ERROR_UNKNOWN_PROPERTY;
    }

    FILE *f = fopen(product_list_path(), "r");
    if (f == NULL) {
        return ERROR_UNKNOWN_PRODUCT;
    }

    struct product p;
    int found = 0;
    while (next_product(f, &p)) {
        if (strcasecmp(p.product_code, product_code) == 0) {
            found = 1;
            break;
        }
    }
    fclose(f);

    if (!found) {
        return ERROR_UNKNOWN_PRODUCT;
    }
    if (strcmp(property, "VersionString") != 0) {
        return ERROR_UNKNOWN_PROPERTY;
    }

    int32_t length = (int32_t)strlen(p.version);
    if (lpValueBuf == NULL) {
        if (pcchValueBuf != NULL) {
            *pcchValueBuf = length;
        }
        return ERROR_SUCCESS;
    }
    if (*pcchValueBuf <= length) {
        *pcchValueBuf = length;
        return ERROR_MORE_DATA;
    }
    ascii_to_utf16(p.version, lpValueBuf);
    *pcchValueBuf = length;
    return ERROR_SUCCESS;
}
