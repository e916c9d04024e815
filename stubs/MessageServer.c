/*
 * Stand-in for the native message server library, which can't be had here. It runs no target:
 * RunDd reads the DD file, one message a line as "severity id text" (severity is the number of
 * TalbeMex's Severity enum), and reports each line in order through the registered callback.
 * One message server a process: the last registered callback gets every message.
 */
#include <stdio.h>
#include <string.h>

typedef void (*MessageCallback)(int severity, int msgId, const char *msgText);

static MessageCallback callback;

/* Registers the callback; returns 1 when the server started */
int RegisterMessageCallback(MessageCallback messageCallback)
{
    callback = messageCallback;
    return callback != NULL;
}

void RunDd(const char *ddPath)
{
    char line[4096];
    int severity, msgId, textStart;
    FILE *dd = fopen(ddPath, "r");
    if (dd == NULL)
    {
        /* ERR_FATAL */
        snprintf(line, sizeof line, "Cannot open DD file %s", ddPath);
        callback(3, 0, line);
        return;
    }
    while (fgets(line, sizeof line, dd) != NULL)
    {
        line[strcspn(line, "\r\n")] = '\0';
        if (sscanf(line, "%d %d %n", &severity, &msgId, &textStart) == 2)
        {
            callback(severity, msgId, line + textStart);
        }
    }
    fclose(dd);
}
