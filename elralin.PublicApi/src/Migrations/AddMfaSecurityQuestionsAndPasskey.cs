/*
 * An Entity Framework Core migration for SQL Server that adds an MFA flag to Users and creates
 * SecurityQuestions and PasskeyCredentials tables, each linked to Users by UserId with cascading
 * deletes. Up runs raw SQL steps in a fixed order: the column, then the tables, then the later
 * column, and finally the indexes, because CREATE INDEX needs its table to exist. Each step checks
 * the catalog first, so it can be rerun against a schema that already has some of these objects.
 * Down reverses the order: it drops indexes, then tables, then the server-named default
 * constraint, and last the MfaEnabled column.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using elralin.Infrastructure.Data.Context;

#nullable disable

namespace elralin.PublicApi.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(DatabaseContext))]
    [Migration("20260507154226_AddMfaSecurityQuestionsAndPasskey")]
    public partial class AddMfaSecurityQuestionsAndPasskey : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // All DDL statements are idempotent — IF NOT EXISTS prevents errors when
            // a prior deployment already applied some of these changes.
            migrationBuilder.Sql("""
                IF NOT EXISTS (
                    SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS
                    WHERE TABLE_NAME = 'Users' AND COLUMN_NAME = 'MfaEnabled'
                )
                ALTER TABLE [Users] ADD [MfaEnabled] bit NOT NULL DEFAULT CAST(0 AS bit)
                """);

            // ON DELETE CASCADE removes a user's security questions when that user is deleted.
            // Creating this table needs the Users table to exist with a uniqueidentifier Id.
            migrationBuilder.Sql("""
                IF NOT EXISTS (
                    SELECT 1 FROM INFORMATION_SCHEMA.TABLES
                    WHERE TABLE_NAME = 'SecurityQuestions'
                )
                CREATE TABLE [SecurityQuestions] (
                    [Id]          bigint         NOT NULL IDENTITY(1,1),
                    [UserId]      uniqueidentifier NOT NULL,
                    [QuestionKey] nvarchar(64)   NOT NULL,
                    [IsCustom]    bit            NOT NULL DEFAULT CAST(0 AS bit),
                    [CreatedDate] datetimeoffset NOT NULL DEFAULT SYSDATETIMEOFFSET(),
                    CONSTRAINT [PK_SecurityQuestions]
                        PRIMARY KEY ([Id]),
                    CONSTRAINT [FK_SecurityQuestions_Users_UserId]
                        FOREIGN KEY ([UserId]) REFERENCES [Users] ([Id]) ON DELETE CASCADE
                )
                """);

            // AnswerHash is added in its own step rather than in CREATE TABLE, so a
            // SecurityQuestions table that already exists without it still gains the column. The
            // default value fills any existing rows, which lets a NOT NULL column be added to a
            // table that is not empty.
            migrationBuilder.Sql("""
                IF NOT EXISTS (
                    SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS
                    WHERE TABLE_NAME = 'SecurityQuestions'
                      AND COLUMN_NAME = 'AnswerHash'
                )
                ALTER TABLE [SecurityQuestions]
                    ADD [AnswerHash] nvarchar(512) NOT NULL DEFAULT N''
                """);

            // As with SecurityQuestions, deleting a user removes that user's passkeys through the
            // cascading foreign key. AaGuid and LastUsedAt are the only nullable columns, and new
            // rows start with SignatureCounter 0 and an empty DeviceName unless the insert
            // supplies values.
            migrationBuilder.Sql("""
                IF NOT EXISTS (
                    SELECT 1 FROM INFORMATION_SCHEMA.TABLES
                    WHERE TABLE_NAME = 'PasskeyCredentials'
                )
                CREATE TABLE [PasskeyCredentials] (
                    [Id]              bigint         NOT NULL IDENTITY(1,1),
                    [UserId]          uniqueidentifier NOT NULL,
                    [CredentialId]    nvarchar(512)  NOT NULL,
                    [PublicKeyBlob]   nvarchar(max)  NOT NULL,
                    [SignatureCounter] bigint        NOT NULL DEFAULT 0,
                    [DeviceName]      nvarchar(256)  NOT NULL DEFAULT N'',
                    [AaGuid]          nvarchar(64),
                    [LastUsedAt]      datetimeoffset,
                    [CreatedDate]     datetimeoffset NOT NULL DEFAULT SYSDATETIMEOFFSET(),
                    CONSTRAINT [PK_PasskeyCredentials]
                        PRIMARY KEY ([Id]),
                    CONSTRAINT [FK_PasskeyCredentials_Users_UserId]
                        FOREIGN KEY ([UserId]) REFERENCES [Users] ([Id]) ON DELETE CASCADE
                )
                """);

            // The existence check is scoped to both the table's object_id and the index name,
            // because SQL Server keeps index names unique only within a table.
            migrationBuilder.Sql("""
                IF NOT EXISTS (
                    SELECT 1 FROM sys.indexes
                    WHERE object_id = OBJECT_ID(N'[dbo].[SecurityQuestions]')
                      AND name = N'IX_SecurityQuestions_UserId'
                )
                CREATE INDEX [IX_SecurityQuestions_UserId]
                    ON [dbo].[SecurityQuestions] ([UserId])
                """);

            // Being unique, this index makes the database reject a second row with the same
            // CredentialId, even if it belongs to a different user.
            migrationBuilder.Sql("""
                IF NOT EXISTS (
                    SELECT 1 FROM sys.indexes
                    WHERE object_id = OBJECT_ID(N'[dbo].[PasskeyCredentials]')
                      AND name = N'IX_PasskeyCredentials_CredentialId'
                )
                CREATE UNIQUE INDEX [IX_PasskeyCredentials_CredentialId]
                    ON [dbo].[PasskeyCredentials] ([CredentialId])
                """);

            // This check follows the same pattern as the other index steps: it matches by table
            // object_id and index name before creating the index.
            migrationBuilder.Sql("""
                IF NOT EXISTS (
                    SELECT 1 FROM sys.indexes
                    WHERE object_id = OBJECT_ID(N'[dbo].[PasskeyCredentials]')
                      AND name = N'IX_PasskeyCredentials_UserId'
                )
                CREATE INDEX [IX_PasskeyCredentials_UserId]
                    ON [dbo].[PasskeyCredentials] ([UserId])
                """);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Indexes are dropped before their tables. Each drop is guarded by IF EXISTS, so Down
            // still completes when Up was only partly applied or an object was already removed.
            migrationBuilder.Sql("IF EXISTS (SELECT 1 FROM sys.indexes WHERE object_id = OBJECT_ID(N'[dbo].[PasskeyCredentials]') AND name = N'IX_PasskeyCredentials_UserId') DROP INDEX [IX_PasskeyCredentials_UserId] ON [dbo].[PasskeyCredentials]");
            // This statement drops the unique CredentialId index, guarded in the same way as the
            // one above.
            migrationBuilder.Sql("IF EXISTS (SELECT 1 FROM sys.indexes WHERE object_id = OBJECT_ID(N'[dbo].[PasskeyCredentials]') AND name = N'IX_PasskeyCredentials_CredentialId') DROP INDEX [IX_PasskeyCredentials_CredentialId] ON [dbo].[PasskeyCredentials]");
            // This is the last index drop. It runs before SecurityQuestions itself is removed.
            migrationBuilder.Sql("IF EXISTS (SELECT 1 FROM sys.indexes WHERE object_id = OBJECT_ID(N'[dbo].[SecurityQuestions]') AND name = N'IX_SecurityQuestions_UserId') DROP INDEX [IX_SecurityQuestions_UserId] ON [dbo].[SecurityQuestions]");
            // Dropping the table also drops its foreign key to Users. Users stays in place because
            // its MfaEnabled column is handled further down.
            migrationBuilder.Sql("IF EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'PasskeyCredentials') DROP TABLE [PasskeyCredentials]");
            // Every row of every user's security questions, including AnswerHash, is lost when
            // this table is dropped.
            migrationBuilder.Sql("IF EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'SecurityQuestions') DROP TABLE [SecurityQuestions]");
            // Dropping this column discards every user's stored MFA flag. Its default constraint
            // was named by the server when Up added the column, so it is looked up and removed first.
            migrationBuilder.Sql("""
                DECLARE @df sysname;
                SELECT @df = dc.name
                FROM sys.default_constraints dc
                JOIN sys.columns c
                    ON c.object_id = dc.parent_object_id AND c.column_id = dc.parent_column_id
                WHERE dc.parent_object_id = OBJECT_ID(N'[Users]') AND c.name = N'MfaEnabled';
                IF @df IS NOT NULL
                BEGIN
                    DECLARE @sql nvarchar(max) = N'ALTER TABLE [Users] DROP CONSTRAINT ' + QUOTENAME(@df);
                    EXEC sp_executesql @sql;
                END
                """);
            // This step must run after the default constraint is removed, because SQL Server will
            // not drop a column that a default constraint is still bound to.
            migrationBuilder.Sql("IF EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = 'Users' AND COLUMN_NAME = 'MfaEnabled') ALTER TABLE [Users] DROP COLUMN [MfaEnabled]");
        }
    }
}
