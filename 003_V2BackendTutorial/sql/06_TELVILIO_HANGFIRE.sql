USE [TELVILIO_HANGFIRE]
GO
-- Hangfire database (HangfireConn): left empty, Hangfire.SqlServer installs its own [HangFire] schema at start (PrepareSchemaIfNecessary).
