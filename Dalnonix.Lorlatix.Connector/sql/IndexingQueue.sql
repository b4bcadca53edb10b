-- The indexing queue table (PostgreSQL), as IndexingQueueItem maps it by EF6 conventions.
CREATE SCHEMA IF NOT EXISTS hawk;

CREATE TABLE IF NOT EXISTS hawk."IndexingQueue" (
    "Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(),
    "Action" text NOT NULL,
    "EventType" text NOT NULL,
    "Item" text NOT NULL,
    "Timestamp" timestamptz NOT NULL
);
